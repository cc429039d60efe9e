/*
 * Describes what moving through a transition involves: an auto-transition flag, costs, separate
 * bypass costs, rewards and a list of requisites. A new instance starts with the flag false and
 * empty containers, which Deserialize then fills from a JSON-style dictionary, each key being
 * optional. Callers can also merge extra currency and item costs or replace the rewards after
 * loading.
 */
using System.Collections.Generic;

using UnityEngine;
using CoreFramework.Json;

namespace CoreFramework
{
    public sealed class TransitionData : ISerializable
    {
        private const string k_keyAutoTransition = "AutoTransition";
        private const string k_keyCosts = "Costs";
        private const string k_keyRewards = "Rewards";
        private const string k_keyRequisites = "Requisites";
        private const string k_keyBypassCosts = "BypassCosts";

        public bool m_autoTransition {get; private set;}
        public CostsContainer m_costs {get; private set;}
        /// <summary>
        /// Unlike the other members this is a public settable field, initialised here instead of in
        /// the constructor; TransitionExtension.CanAffordToBypass reads it.
        /// </summary>
        public CostsContainer m_bypassCosts = new CostsContainer();
        public RewardsContainer m_rewards {get; private set;}
        public List<RequisiteData> m_requisitesData {get; private set;}

        public TransitionData()
        {
            m_autoTransition = false;
            m_costs = new CostsContainer();
            m_rewards = new RewardsContainer();
            m_requisitesData = new List<RequisiteData>();
        }

        public void SetRewards(RewardsContainer rewards)
        {
            // Previous rewards are dropped by starting a fresh container before adding the given
            // ones.
            m_rewards = new RewardsContainer();
            AddRewards(rewards);
        }

        public void AddRewards(RewardsContainer rewards)
        {
            m_rewards.AddRewards(rewards);
        }

        public void AddCurrencyCosts(Dictionary<string, int> currencies)
        {
            // Amounts for a key already present are summed, otherwise the key is added: an
            // existing cost of 5 for a key plus a new 3 gives 8.
            foreach(KeyValuePair<string, int> cost in currencies)
            {
                if (m_costs.m_currencies.ContainsKey(cost.Key))
                {
                    m_costs.m_currencies[cost.Key] += cost.Value;
                }
                else
                {
                    m_costs.m_currencies.Add(cost.Key, cost.Value);
                }
            }
        }

        public void AddItemCosts(Dictionary<string, int> items)
        {
            // Same merge as AddCurrencyCosts, applied to item costs.
            foreach(KeyValuePair<string, int> cost in items)
            {
                if (m_costs.m_items.ContainsKey(cost.Key))
                {
                    m_costs.m_items[cost.Key] += cost.Value;
                }
                else
                {
                    m_costs.m_items.Add(cost.Key, cost.Value);
                }
            }
        }

        public object Serialize()
        {
            return null;
        }

        public void Deserialize(object data)
        {
            // Each key is optional; a missing key leaves the constructor's default or any earlier
            // value in place.
            Dictionary<string, object> dataDict = data.AsDictionary();
            if (dataDict.ContainsKey(k_keyAutoTransition))
            {
                m_autoTransition = dataDict.GetValue(k_keyAutoTransition).AsBool();
            }
            
            if (dataDict.ContainsKey(k_keyCosts))
            {
                // Costs, bypass costs and rewards are deserialized into the existing containers,
                // while requisites replace the whole list.
                m_costs.Deserialize(dataDict.GetValue(k_keyCosts).AsDictionary());
            }
            if (dataDict.ContainsKey(k_keyBypassCosts)) {
                m_bypassCosts.Deserialize(dataDict.GetValue(k_keyBypassCosts).AsDictionary());
            }

            if (dataDict.ContainsKey(k_keyRewards))
            {
                m_rewards.Deserialize(dataDict.GetValue(k_keyRewards).AsDictionary());
            }

            if (dataDict.ContainsKey(k_keyRequisites))
            {
                m_requisitesData = dataDict.GetValue(k_keyRequisites).AsListOfSerializables<RequisiteData>();
            }
        }
    }
}
