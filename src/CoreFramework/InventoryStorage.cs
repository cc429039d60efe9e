/*
 * Keeps one account's items in a dictionary keyed by item ID and applies deposits and withdrawals
 * to them. Every amount change passes through AddNewItem, SetBalance or Remove, and each raises
 * OnInventoryAmountChangedEvent with the previous and new amounts. A previous amount of -1 marks
 * an item that was just added. Deposits are capped at an item's maximum, while withdrawals stop at
 * zero and remove the item once it falls below its minimum. Serialization wraps all items under a
 * single key.
 */
using CoreFramework.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CoreFramework
{
    //Contains a list of items held by a given account. 
    public class InventoryStorage : CoreFramework.Json.ISerializable
    {
        /// <summary>
        /// This pair goes to amount-change listeners: m_previous is -1 for a newly added item, and
        /// m_current is 0 for a removed one.
        /// </summary>
        public struct BalanceValues
        {
            public BalanceValues(int previous, int current)
            {
                m_previous = previous;
                m_current = current;
            }

            public int m_previous;
            public int m_current;
        }

        public delegate void InventoryAmountChangedDelegate(InventoryItem inventoryItem, BalanceValues balanceValues);
        /// <summary>
        /// The dictionary is public and mutable, and direct writes to it skip AddNewItem, so they
        /// neither hook the save callback nor raise the amount event.
        /// </summary>
        public Dictionary<string, InventoryItem> m_inventory = new Dictionary<string, InventoryItem>();
        private const string k_keyInventoryStorage = "InventoryStorage";

        public InventoryStorage()
        {
        }

        public event InventoryAmountChangedDelegate OnInventoryAmountChangedEvent;

        #region ISerializable implementation
        public object Serialize()
        {
            var root = new JsonDictionary();

            var inventoryData = new JsonDictionary();

            foreach (var item in m_inventory)
            {
                inventoryData[item.Key] = item.Value.Serialize();
            }
            root[k_keyInventoryStorage] = inventoryData;

            return root;
        }

        public void Deserialize(object data)
        {
            var root = data.AsDictionary();

            m_inventory.Clear();
            // Each item is rebuilt through AddNewItem, so listeners get one notification from -1
            // to the loaded amount per item.
            var tempInventory = root.GetValueOrAssert(k_keyInventoryStorage).AsDictionary();
            foreach (var item in tempInventory)
            {
                // Deserialize then overwrites the ID and amounts, so the key in m_inventory comes
                // from the item's own ItemID data rather than this outer key.
                var newItem = new InventoryItem(item.Key, 1, int.MaxValue);
                newItem.Deserialize(item.Value.AsDictionary());
                
                AddNewItem(newItem);
            }
        }
        #endregion

        public bool HasItem(string itemID)
        {
            return m_inventory.ContainsKey(itemID);
        }

        /// <summary>
        /// Find the inventory item with the matching ID
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns>The item stored under the ID</returns>
        public InventoryItem GetItem(string itemID)
        {
            // The ID must be present, because the indexer throws KeyNotFoundException otherwise;
            // HasItem or GetNumberOfItems check for an item without throwing.
            var foundItem = m_inventory[itemID];

            return foundItem;
        }

        /// <summary>
        /// Get the number of items that an account has
        /// </summary>
        /// <param name="itemID"></param>
        public int GetNumberOfItems(string itemID)
        {
            var numberOfItems = 0;

            if (HasItem(itemID))
            {
                numberOfItems = m_inventory[itemID].m_currentAmount;
            }

            return numberOfItems;
        }

        #region Deposit
        /// <summary>
        /// Adds the amount to an existing item, or creates a new item with that amount. The amount is capped at the item's max amount
        /// </summary>
        /// <param name="itemID"></param>
        /// <param name="depositAmount"></param>
        public void Deposit(string itemID, int depositAmount)
        {
            InventoryItem item = null;

            if (HasItem(itemID))
            {
                item = GetItem(itemID);
            }
            else
            {
                // New items start at zero so that the deposit below supplies the whole amount.
                // Listeners see -1 to 0, then 0 to the deposited amount.
                item = new InventoryItem(itemID, 0, int.MaxValue);
                Debug.LogWarning(string.Format("Depositing a new inventory item with ID '{0}'. It will not have attached data.", itemID));
                AddNewItem(item);
            }

            var newAmount = item.m_currentAmount + depositAmount;
            var maxAmount = item.m_maxAmount;
            // Example: holding 8 with a maximum of 10, a deposit of 5 gives 13, which is capped to
            // 10.
            if (newAmount > maxAmount)
            {
                Debug.LogWarning(string.Format("Trying to Set Value {0} for {1} when the max is {2}, will set to max value", newAmount, itemID, maxAmount));
                newAmount = maxAmount;
            }

            SetBalance(itemID, newAmount);
        }

        public void Deposit(InventoryItem item)
        {
            if (!m_inventory.ContainsKey(item.m_id))
            {
                // The caller's instance itself is stored, so later changes to that object change
                // the inventory.
                AddNewItem(item);
            }
            else
            {
                Debug.LogWarning(string.Format("Item with ID '{0}' already exists in inventory. {1} will be added to the current amount.", item.m_id, item.m_currentAmount));
                // Only the incoming amount is used; its tags, data and limits are ignored, and the
                // stored item keeps its own.
                Deposit(item.m_id, item.m_currentAmount);
            }
        }

        public void DepositMultiple(IList<InventoryItem> items)
        {
            foreach (var item in items)
            {
                Deposit(item);
            }
        }

        public void DepositMultiple(Dictionary<string, int> items)
        {
            foreach (var item in items)
            {
                Deposit(item.Key, item.Value);
            }
        }
        #endregion Deposit

        #region Withdraw
        public void Withdraw(string itemID, int amount)
        {
            var item = GetItem(itemID);
            var oldAmount = item.m_currentAmount;
            var newAmount = oldAmount - amount;
            // Example: holding 5 and withdrawing 7 gives -2, which is clamped to 0.
            if (newAmount < 0)
            {
                Debug.Log(string.Format("Trying to withdraw {0} {1} when you only have {2}", amount, itemID, oldAmount));
                newAmount = 0;
            }

            // With the default minimum of 1, reaching 0 removes the item. An item with a minimum
            // of 0 stays in the inventory at 0 instead.
            if (newAmount < item.m_minAmount)
            {
                Remove(item.m_id);
            }
            else
            {
                SetBalance(itemID, newAmount);
            }
        }

        public void Withdraw(ItemAmount item)
        {
            Withdraw(item.m_itemID, item.m_amount);
        }

        public void WithdrawMultiple(IList<ItemAmount> items)
        {
            foreach (var item in items)
            {
                Withdraw(item);
            }
        }

        public bool Remove(string itemID)
        {
            var removed = false;
            if (HasItem(itemID))
            {
                var item = GetItem(itemID);
                var oldValue = item.m_currentAmount;

                m_inventory.Remove(itemID);

                removed = true;

                // Listeners are notified after removal, so a listener that queries the storage
                // finds the item already gone.
                NotifyBalanceChange(item, oldValue, 0);
            }
            return removed;
        }
        #endregion Withdraw

        public bool CanAfford(InventoryItem item)
        {
            return CanAfford(item.m_id, item.m_currentAmount);
        }

        public bool CanAfford(string itemID, int requestedAmount)
        {
            var currentAmount = GetNumberOfItems(itemID);
            // A missing item counts as zero, so any request for zero or fewer units is affordable.
            return currentAmount >= requestedAmount;
        }

        public List<InventoryItem> GetItems()
        {
            // A new list is returned, so later changes to the dictionary do not alter it, although
            // the item objects themselves are shared.
            var inventoryList = m_inventory.Values.ToList();

            return inventoryList;
        }

        public List<InventoryItem> GetItemsWithTag(string tag)
        {
            var taggedItems = new List<InventoryItem>();
            foreach (var pair in m_inventory)
            {
                if (pair.Value.HasTag(tag))
                {
                    taggedItems.Add(pair.Value);
                }
            }

            return taggedItems;
        }

        public List<InventoryItem> GetItemsWithTags(IList<string> tags)
        {
            var taggedItems = new List<InventoryItem>();
            foreach (var pair in m_inventory)
            {
                if (pair.Value.HasTags(tags))
                {
                    taggedItems.Add(pair.Value);
                }
            }

            return taggedItems;
        }

        public void ResetData()
        {
            m_inventory.Clear();
        }

        private void AddNewItem(InventoryItem item)
        {
            // Every added item sends its data-changed event to the InventoryService, so that
            // service must be available through GlobalDirector whenever items are added, including
            // during loading.
            item.OnDataUpdated += GlobalDirector.Service<InventoryService>().OnDataUpdateEvent;
            m_inventory.Add(item.m_id, item);
            NotifyBalanceChange(item, -1, item.m_currentAmount);
        }

        private void SetBalance(string itemID, int currentAmount)
        {
            var item = GetItem(itemID);
            var oldValue = item.m_currentAmount;
            item.SetAmount(currentAmount);
            NotifyBalanceChange(item, oldValue, currentAmount);
        }

        private void NotifyBalanceChange(InventoryItem inventoryItem, int oldAmount, int currentAmount)
        {
            if (OnInventoryAmountChangedEvent != null)
            {
                var balances = new BalanceValues(oldAmount, currentAmount);
                OnInventoryAmountChangedEvent(inventoryItem, balances);
            }
        }
    } 
}
