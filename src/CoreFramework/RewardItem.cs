/*
 * One item reward: an item type, an amount and an optional data dictionary, read from and written
 * to JSON under "Type", "Amount" and "Data". Type and Amount are required when reading. Data is
 * written only when non-empty, and reading JSON without it keeps the existing dictionary.
 */
using System;
using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
    public sealed class RewardItem : ISerializable
    {
        /// <summary>
        /// TransactionService reads this amount together with m_type when it deposits the reward
        /// into the inventory.
        /// </summary>
        public int m_amount;
        public string m_type { get; private set; }
        public Dictionary<string, object> m_data { get; private set; }

        private const string k_keyType = "Type";
        private const string k_keyAmount = "Amount";
        private const string k_keyData = "Data";

        public RewardItem()
        {
            m_data = new Dictionary<string, object>();
        }

        public RewardItem(string type, int amount, Dictionary<string, object> data = null) : this()
        {
            m_type = type;
            m_amount = amount;

            // A null argument keeps the empty dictionary, so m_data is never null after
            // construction.
            if (data != null)
            {
                m_data = data;
            }
        }

        #region ISerializable implementation

        public object Serialize()
        {
            JsonDictionary data = new JsonDictionary();

            data[k_keyType] = m_type;
            data[k_keyAmount] = m_amount;

            if (m_data.Count > 0)
            {
                data[k_keyData] = m_data;
            }

            return data;
        }

        public void Deserialize(object data)
        {
            Dictionary<string, object> jsonData = JsonWrapper.AsDictionary(data);

            m_type = JsonWrapper.AsString(jsonData.GetValueOrAssert(k_keyType));
            m_amount = JsonWrapper.AsInt(jsonData.GetValueOrAssert(k_keyAmount));

            if (jsonData.ContainsKey(k_keyData))
            {
                m_data = JsonWrapper.AsDictionary(JsonWrapper.GetValue(jsonData, k_keyData));
            }
        }

        #endregion
    }
}
