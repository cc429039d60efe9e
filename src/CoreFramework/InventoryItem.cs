/*
 * Describes one stack of an inventory item: an ID, lowercased tags, a free-form data string, and
 * current, minimum and maximum amounts. InventoryStorage keeps these items by ID, changes the
 * amount through SetAmount, and removes an item once a withdrawal takes it below m_minAmount.
 * SetData raises OnDataUpdated, which the storage wires to the inventory service so that data
 * changes mark it for saving. Serialize and Deserialize map the fields to and from a JSON
 * dictionary using the key constants below.
 */
using System.Collections.Generic;
using UnityEngine;
using CoreFramework.Json;

namespace CoreFramework
{
    public class InventoryItem : IMetaDataSerializable, CoreFramework.Json.ISerializable
    {
        public delegate void InventoryItemDelegate(InventoryItem item);

        //a min amount of zero means the item will never be destroyed. This allows for an item to exist with zero instances
        public int m_minAmount = 1;

        private const string k_keyItemID = "ItemID";
        private const string k_keyTags = "Tags";
        private const string k_keyData = "Data";
        private const string k_keyCurrentAmount = "CurrentAmount";
        private const string k_keyMinAmount = "MinAmount";
        private const string k_keyMaxAmount = "MaxAmount";
        /// <summary>
        /// The defaults are one unit, an unbounded maximum and an empty tag list; m_minAmount keeps
        /// its initializer of 1.
        /// </summary>
        public InventoryItem()
        {
            m_maxAmount = int.MaxValue;
            m_tags = new List<string>();
            m_currentAmount = 1;
        }

        /// <summary>
        /// This chains to the parameterless constructor first, so m_tags exists before AddTags
        /// runs.
        /// </summary>
        public InventoryItem(string itemID, int currentAmount = 1, int maxAmount = int.MaxValue, List<string> itemTags = null) : this()
        {
            m_id = itemID;
            m_currentAmount = currentAmount;
            m_maxAmount = maxAmount;
            
            if (itemTags != null)
            {
                AddTags(itemTags);
            }
        }

        public string m_id { get; set; }
        public List<string> m_tags { get; private set; }
        public string m_data { get; private set; }
        public int m_maxAmount { get; private set; }
        public int m_currentAmount { get; private set; }

        public event InventoryItemDelegate OnDataUpdated;

        public void AddTag(string tag)
        {
            //Keep everythin lower case to avoid duplication of tags
            var lowerCaseTag = tag.ToLower();

            // The comparison uses the lowercased form, so adding "Rare" after "rare" only logs a
            // message.
            if (!m_tags.Contains(lowerCaseTag))
            {
                m_tags.Add(lowerCaseTag);
            }
            else
            {
                Debug.Log(string.Format("Item {0} already has tag {1}", m_id, lowerCaseTag));
            }
        }

        public void AddTags(List<string> tags)
        {
            foreach (var tag in tags)
            {
                AddTag(tag);
            }
        }

        public bool HasTag(string checkTag)
        {
            //Keep everythin lower case to avoid duplication of tags
            var lowerCaseTag = checkTag.ToLower();
            return m_tags.Contains(lowerCaseTag);
        }

        public bool HasTags(IList<string> tags)
        {
            // An empty tag list leaves this true, so every item matches when no tags are required.
            var hasAllTags = true;

            foreach (var tag in tags)
            {
                if (!HasTag(tag))
                {
                    hasAllTags = false;
                    break;
                }
            }
            return hasAllTags;
        }

        public void SetData(string data)
        {
            m_data = data;

            // Only SetData raises this event. SetAmount changes the amount silently, and the
            // storage reports balance changes itself.
            if (OnDataUpdated != null)
            {
                OnDataUpdated(this);
            }
        }

        public void SetAmount(int amount)
        {
            m_currentAmount = amount;
        }

        #region ISerializable implementation

        public object Serialize()
        {
            // Tags go through JsonWrapper's list helper, and m_data may be null when no data was
            // ever set.
            var root = new JsonDictionary
            {
                {k_keyItemID, m_id},
                {k_keyCurrentAmount, m_currentAmount},
                {k_keyMinAmount, m_minAmount},
                {k_keyMaxAmount, m_maxAmount},
                {k_keyTags, JsonWrapper.SerializeListOfTypes(m_tags)},
                {k_keyData, m_data}
            };
            return root;
        }

        public void Deserialize(object data)
        {
            var root = data.AsDictionary();

            m_id = root.GetValueOrAssert(k_keyItemID).AsString();

            // Data is optional; when the key is absent, m_data keeps whatever it held before.
            if(root.ContainsKey(k_keyData))
            {
                m_data = root.GetValue(k_keyData).AsString();
            }
            m_currentAmount = root.GetValueOrAssert(k_keyCurrentAmount).AsInt();
            m_minAmount = root.GetValueOrAssert(k_keyMinAmount).AsInt();
            m_maxAmount = root.GetValueOrAssert(k_keyMaxAmount).AsInt();

            // The loaded list replaces m_tags as it is, without passing through AddTag's
            // lowercasing or duplicate check.
            m_tags = root.GetValueOrAssert(k_keyTags).AsList<string>();
        }

        #endregion
    }
}
