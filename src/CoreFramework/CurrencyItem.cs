using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
    /// <summary>
    /// An amount of one currency and the most of it an account may hold. Read and written as
    /// {"CurrencyID":"Grind","Value":10,"MaxValue":99}; without "MaxValue" there is no limit.
    /// </summary>
    public sealed class CurrencyItem : ISerializable
    {
        #region Keys
        private const string k_keyCurrencyID = "CurrencyID";
        private const string k_keyValue = "Value";
        private const string k_keyMaxValue = "MaxValue";
        #endregion

        #region Constants
        /// <summary>
        /// The maximum of a currency with no limit.
        /// </summary>
        public const int k_unlimited = int.MaxValue;
        #endregion

        #region Initialisers
        /// <summary>
        /// An empty item: no currency, no amount, no limit.
        /// </summary>
        public CurrencyItem()
        {
            m_currencyID = string.Empty;
            m_value = 0;
            m_maxValue = k_unlimited;
        }

        public CurrencyItem(string currencyID, int value, int maxValue = k_unlimited)
        {
            m_currencyID = currencyID;
            m_value = value;
            m_maxValue = maxValue;
        }
        #endregion

        #region Properties
        public string m_currencyID { get; private set; }
        public int m_value { get; private set; }
        public int m_maxValue { get; private set; }
        #endregion

        #region Public Methods
        public bool HasLimit()
        {
            return m_maxValue != k_unlimited;
        }

        public void SetValue(int value)
        {
            m_value = value;
        }

        public void SetMaxValue(int maxValue)
        {
            m_maxValue = maxValue;
        }
        #endregion

        #region ISerializable implementation
        public object Serialize()
        {
            var data = new JsonDictionary()
            {
                { k_keyCurrencyID, m_currencyID },
                { k_keyValue, m_value }
            };

            if (HasLimit())
            {
                data.Add(k_keyMaxValue, m_maxValue);
            }

            return data;
        }

        /// <summary>
        /// "CurrencyID" is required. "Value" defaults to 0 and "MaxValue" to no limit. Other keys
        /// are ignored, so a collectible entry can hold its currency fields beside its own.
        /// </summary>
        public void Deserialize(object data)
        {
            Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);

            m_currencyID = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(dictionary, k_keyCurrencyID));
            m_value = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(dictionary, k_keyValue, 0));
            m_maxValue = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(dictionary, k_keyMaxValue, k_unlimited));
        }
        #endregion
    }
}
