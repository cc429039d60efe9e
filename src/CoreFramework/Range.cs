using System;
using CoreFramework.Json;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CoreFramework
{
    /// <summary>
    /// A lower and an upper bound of one numeric type, editable in the inspector and read from
    /// JSON as {"LowerBound":a,"UpperBound":b}. The bounds are stored as given; nothing checks that
    /// the lower one is the smaller.
    /// </summary>
    [Serializable]
    public abstract class Range<T> : ISerializable
    {
        #region Keys
        protected const string k_keyLowerBound = "LowerBound";
        protected const string k_keyUpperBound = "UpperBound";
        #endregion

        #region Fields
        [SerializeField]
        protected T m_lowerBound;
        [SerializeField]
        protected T m_upperBound;
        #endregion

        #region Initialisers
        protected Range()
        {
        }

        protected Range(T lowerBound, T upperBound)
        {
            m_lowerBound = lowerBound;
            m_upperBound = upperBound;
        }
        #endregion

        #region Properties
        public T Lower
        {
            get { return m_lowerBound; }
            set { m_lowerBound = value; }
        }

        public T Upper
        {
            get { return m_upperBound; }
            set { m_upperBound = value; }
        }
        #endregion

        #region Public Methods
        public abstract T Length();

        /// <summary>
        /// Both bounds can come out. Integers are drawn evenly from lower to upper inclusive, so
        /// 1 to 3 gives 1, 2 or 3; floats from anywhere between the bounds.
        /// </summary>
        public T GetRandomValueInBounds()
        {
            object value;
            if (typeof(T) == typeof(int))
            {
                int lower = (int)(object)m_lowerBound;
                int upper = (int)(object)m_upperBound;
                // Random.Range excludes its integer maximum, so one past the upper bound is asked
                // for, unless that would overflow.
                value = Random.Range(lower, upper == int.MaxValue ? upper : upper + 1);
            }
            else
            {
                value = Random.Range((float)(object)m_lowerBound, (float)(object)m_upperBound);
            }
            return (T)value;
        }
        #endregion

        #region ISerializable implementation
        public virtual object Serialize()
        {
            return new JsonDictionary()
            {
                { k_keyLowerBound, m_lowerBound },
                { k_keyUpperBound, m_upperBound }
            };
        }

        public abstract void Deserialize(object data);
        #endregion
    }
}
