/*
 * Collects the rewards of a transition: currency amounts keyed by currency ID, and a list of item
 * rewards. TransactionService.Reward deposits both parts, and AddRewards merges another container
 * into this one. Each part is written to JSON only when non-empty. When reading, a missing part
 * keeps what the instance already holds.
 */
using System;
using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
   public sealed class RewardsContainer : ISerializable
   {
        public Dictionary<string, int> m_currencies      = new Dictionary<string, int>();
        public List<RewardItem> m_items                 = new List<RewardItem>();

        private const string k_keyCurrencies = "Currencies";
        private const string k_keyItems = "Items";

        public RewardsContainer()
        {

        }

        #region ISerializable implementation

        public object Serialize()
        {
          JsonDictionary data = new JsonDictionary();

          if (m_currencies.Count > 0) {
             JsonDictionary currencies = new JsonDictionary();
             foreach (var pair in m_currencies) {
                currencies[pair.Key] = pair.Value;
             }
             data[k_keyCurrencies] = currencies;
          }

          if (m_items.Count > 0) {
             object[] items = JsonWrapper.CreateJsonArray(m_items.Count);
             for (int i = 0; i < m_items.Count; ++i) {
                items[i] = m_items[i].Serialize();
             }
             data[k_keyItems] = items;
          }

          return data;
        }

        public void Deserialize(object data)
        {
          Dictionary<string, object> jsonData = JsonWrapper.AsDictionary(data);

          if (jsonData.ContainsKey(k_keyCurrencies)) {
             m_currencies = JsonWrapper.AsDictionary<string, int>(JsonWrapper.GetValue(jsonData, k_keyCurrencies));
          }

          if (jsonData.ContainsKey(k_keyItems)) {
             m_items = JsonWrapper.AsListOfSerializables<RewardItem>(JsonWrapper.GetValue(jsonData, k_keyItems));
          }
        }

        #endregion

        public void AddRewards(RewardsContainer rewards)
        {
           foreach (var reward in rewards.m_currencies) {
              if (m_currencies.ContainsKey(reward.Key)) {
                 // Amounts for an ID present on both sides are summed: {gold: 5} merged with
                 // {gold: 3, gems: 1} gives {gold: 8, gems: 1}.
                 m_currencies[reward.Key] += reward.Value;
              } else {
                 m_currencies.Add(reward.Key, reward.Value);
              }
           }

           // The item objects themselves are appended, so both containers then reference the same
           // RewardItem instances. Items of the same type are not combined.
           m_items.AddRange(rewards.m_items);
        }
   }
}
