/*
 * Float range that fills its bounds from a JSON object holding the lower and upper bound keys
 * defined by its Range base, and measures its span.
 */
using System;
using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
    [Serializable]
    public sealed class RangeFloat : Range<float>
    {
        #region Initialisers
        public RangeFloat() : base() {}
        public RangeFloat(RangeFloat values) : base(values.Lower, values.Upper) {}
        public RangeFloat(float lowerBound, float upperBound) : base(lowerBound, upperBound) {}
        #endregion
        
        #region Override Public Methods
        public override float Length()
        {
			// Plain difference with no ordering check, e.g. 2.5 to 7 gives 4.5; swapped bounds
			// give a negative length.
			return m_upperBound - m_lowerBound;
        }

        public override void Deserialize(object data)
        {
            Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);

            m_lowerBound = JsonWrapper.AsFloat(dictionary.GetValueOrAssert (k_keyLowerBound));
            m_upperBound = JsonWrapper.AsFloat(dictionary.GetValueOrAssert (k_keyUpperBound));
        }
        #endregion
    }

}
