// Stand-in for the Unity engine (UnityEngine): Object, the base of everything the engine owns (Destroy, Instantiate, Find).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base class of engine objects. A destroyed object compares equal to null (==, != and the
    /// implicit bool), as in the engine.
    /// </summary>
    public class Object
    {
        private static int s_nextInstanceId;

        [NonSerialized]
        private int m_instanceId;

        private string m_name;

        [NonSerialized]
        internal bool m_isDestroyed;

        public Object()
        {
            m_instanceId = ++s_nextInstanceId;
        }

        /// <summary>The object's name (a component's is its GameObject's).</summary>
        public string name
        {
            get { return GetObjectName(); }
            set { SetObjectName(value); }
        }

        internal virtual string GetObjectName()
        {
            return m_name ?? string.Empty;
        }

        internal virtual void SetObjectName(string value)
        {
            m_name = value;
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        public override bool Equals(object other)
        {
            Object otherObject = other as Object;
            if (otherObject == null && other != null)
            {
                return false;
            }
            return Compare(this, otherObject);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static bool operator ==(Object x, Object y)
        {
            return Compare(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !Compare(x, y);
        }

        private static bool Compare(Object x, Object y)
        {
            bool xNull = (object)x == null;
            bool yNull = (object)y == null;
            if (xNull && yNull)
            {
                return true;
            }
            if (yNull)
            {
                return x.m_isDestroyed;
            }
            if (xNull)
            {
                return y.m_isDestroyed;
            }
            return ReferenceEquals(x, y);
        }

        #region Destroy

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            Engine.ScheduleDestroy(obj);
        }

        /// <summary>Destroys the object now.</summary>
        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        /// <summary>Keeps a root GameObject (or a component's) through scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            Engine.KeepOnLoad(target);
        }

        #endregion

        #region Instantiate

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent);
        }

        #endregion

        #region Find

        /// <summary>The first component of type T on an active GameObject (or the first active GameObject).</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)Engine.FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return Engine.FindObjectOfType(type);
        }

        /// <summary>Every component of type T on active GameObjects, in creation order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return (T[])Engine.FindObjectsOfType(typeof(T));
        }

        /// <summary>The array's element type is <paramref name="type"/>, so it can be cast to T[].</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            return Engine.FindObjectsOfType(type);
        }

        #endregion

        /// <summary>
        /// The copy Instantiate makes of an object that is not a GameObject or Component: a
        /// field-by-field copy with a new instance id. Assets holding collections override it.
        /// </summary>
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_isDestroyed = false;
            copy.m_instanceId = ++s_nextInstanceId;
            return copy;
        }
    }
}
