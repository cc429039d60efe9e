/*
 * Integer range read from a JSON object with the base class's lower and upper bound keys; the copy
 * constructor takes its bounds from another instance.
 */
using System;
using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
    [Serializable]
    public sealed class RangeInteger : Range<int>
    {
        #region Initialisers
        public RangeInteger() : base() {}
        public RangeInteger(RangeInteger values) : base(values.Lower, values.Upper) {}
        public RangeInteger(int lowerBound, int upperBound) : base(lowerBound, upperBound) {}
        #endregion
        
        #region Override Public Methods
        public override int Length()
        {
			// A difference, not a count of values: 3 to 10 gives 7, not the 8 integers it spans,
			// and swapped bounds give a negative result.
			return m_upperBound - m_lowerBound;
        }

        public override void Deserialize(object data)
        {
            Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);

            m_lowerBound = JsonWrapper.AsInt(dictionary.GetValueOrAssert(k_keyLowerBound));
            m_upperBound = JsonWrapper.AsInt(dictionary.GetValueOrAssert(k_keyUpperBound));
        }
        #endregion
    }

}
