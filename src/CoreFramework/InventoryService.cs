/*
 * Holds named inventory storages and is the entry point for deposits, withdrawals, balance queries
 * and moving staged items into a main storage. Each storage is an InventoryStorage keyed by ID,
 * and constants name a default storage and a default staging storage. Calls that change data set
 * m_save, and ServiceUpdate turns that flag into a single Save, so several changes in one frame
 * produce one write. The whole map is serialized to one encrypted JSON file. Default contents can
 * come from a Resources text asset.
 */
using CoreFramework.Json;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
    public class InventoryService : Service, ISavable, IClearable, CoreFramework.Json.ISerializable
    {
        public delegate void StorageChanged(InventoryStorage newAccount);

        public const string k_defaultStorage = "DefaultPlayerInventory";
        public const string k_defaultStagingStorage = "DefaultPlayerInventoryStaging";

        //Save/Load
        private const bool k_encrypted = true;
        private const string k_filePath = "InventorySystem.json";

        private const string k_inventoryDefaultResourcePath = "Metadata/StartupSaveData/InventorySystem";

        //Variables
        private bool m_save = false;

        private Dictionary<string, InventoryStorage> m_accounts = new Dictionary<string, InventoryStorage>();

        public event StorageChanged OnStorageChanged;

        public InventoryService()
        {
            RegisterSavable();
            RegisterClearable();
        }

        public override void ServiceUpdate()
        {
            if (m_save)
            {
                // The flag is cleared before Save runs, so one flagged update produces exactly one
                // Save.
                m_save = false;
                Save();
            }
        }

        #region ISerializable implementation
        public object Serialize()
        {
            // The output maps each storage ID to that storage's own dictionary, which in turn
            // wraps its items under the "InventoryStorage" key.
            Dictionary<string, object> root = new JsonDictionary();
            
            foreach (var account in m_accounts)
            {
                root.Add(account.Key, account.Value.Serialize());
            }
            return root;
        }

        public void Deserialize(object data)
        {
            var root = data.AsDictionary();

            m_accounts.Clear();
            foreach (KeyValuePair<string, object> i in root)
            {
                var newAccount = new InventoryStorage();

                // Listeners receive each new storage before its items are deserialized. Anything
                // they subscribe to OnInventoryAmountChangedEvent therefore also sees every loaded
                // item being added, with a previous amount of -1.
                if (OnStorageChanged != null)
                {
                    OnStorageChanged(newAccount);
                }

                m_accounts.Add(i.Key, newAccount);
                newAccount.Deserialize(i.Value);
            }
        }
        #endregion

        #region SavingLoading implementation

        /// <summary>
        /// Loads from persisted data
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
            var wasLoaded = false;
            // load real data
            if (FileSystem.DoesFileExist(k_filePath, FileSystem.Location.Persistent))
            {
                // When no persistent file exists, this returns false and leaves the current
                // storages in place.
                var root = JsonWrapper.ParseJsonFile(k_filePath, k_encrypted);
                Deserialize(root);
                wasLoaded = true;
            }
            return wasLoaded;
        }

        /// <summary>
        /// Save inventory data
        /// </summary>
        /// <param name="immediate">If true, saving will happen immediately instead of at the end of frame</param>
        public void Save(bool immediate = false)
        {
            var data = (Dictionary<string, object>)Serialize();
            GlobalDirector.Service<SaveDataService>().Save(k_filePath, data, immediate, k_encrypted);
        }

        /// <summary>
        /// Registers this class as a savable data manager
        /// </summary>
        public void RegisterSavable()
        {
            GlobalDirector.Service<SaveDataService>().RegisterSavable(this);
        }

        public void LoadDefaultData()
        {
            // A missing asset leaves the current storages as they are; a found asset replaces all
            // of them through Deserialize.
            var asset = Resources.Load<TextAsset>(k_inventoryDefaultResourcePath);
            if(asset != null)
            {
                object root = JsonWrapper.ParseJsonFromTextAsset(asset);
                Deserialize(root);
            }
        }

        public string GetRelativeFilePath()
        {
            return k_filePath;
        }

        #endregion SavingLoading

        #region IClearable implementation
        public void RegisterClearable()
        {
            GlobalDirector.Service<ClearDataService>().RegisterClearable(this);
        }

        public void ClearData()
        {
            ClearInventories();
        }
        #endregion IClearable

        #region Public methods
        public InventoryStorage GetStorage(string inventoryID = InventoryService.k_defaultStorage)
        {
            InventoryStorage foundAccount = null;

            // This never returns null: an unknown ID creates an empty storage. Because
            // CreateStorage sets m_save, even a balance query on a new ID causes a save on the
            // next update.
            if (!m_accounts.ContainsKey(inventoryID))
            {
                Debug.Log(string.Format("Storage {0} does not exists, will create it anyway", inventoryID));
                foundAccount = CreateStorage(inventoryID);
            }
            else
            {
                foundAccount = m_accounts.GetValueOrDefault(inventoryID);
            }

            return foundAccount;
        }

        public InventoryStorage CreateStorage(string inventoryID)
        {
            if (m_accounts.ContainsKey(inventoryID))
            {
                Debug.Log(string.Format("Storage {0} already exists", inventoryID));
            }
            // The ID must be new, because Dictionary.Add throws ArgumentException on a duplicate
            // key; GetStorage only calls this after checking.
            var newAccount = new InventoryStorage();
            m_accounts.Add(inventoryID, newAccount);
            
            m_save = true;
            return m_accounts.GetValueOrDefault(inventoryID);
        }

        public void DeleteAccount(string accountID)
        {
            if (!m_accounts.ContainsKey(accountID))
            {
                // An unknown ID logs a warning and returns without marking a save.
                Debug.LogWarning(string.Format("Account {0} does not exists", accountID));
                return;
            }
            
            m_save = true;
            m_accounts.Remove(accountID);
        }

        public void ClearInventories()
        {
            m_accounts.Clear();
            m_save = true;
        }

        public void ResetSystem()
        {
            // GetStorage creates either storage if it is missing, so afterwards both storages
            // exist and are empty.
            GetStorage(k_defaultStorage).ResetData();
            GetStorage(k_defaultStagingStorage).ResetData();
            m_save = true;
        }

        public bool CanAfford(int cost, string itemID, string inventoryID = InventoryService.k_defaultStorage)
        {
            // Argument order here is cost then item, but InventoryStorage.CanAfford takes item
            // then amount. A storage holding exactly cost units can afford the cost.
            var account = GetStorage(inventoryID);
            return account.CanAfford(itemID, cost);
        }
        #region Balance
        /// <summary>
        /// Get to know how many of the item have been deposited to the inventory
        /// </summary>
        /// <param name="itemID"></param>
        /// <param name="inventoryID"></param>
        public int GetBalance(string itemID, string inventoryID = InventoryService.k_defaultStorage)
        {
            var account = GetStorage(inventoryID);
            return account.GetNumberOfItems(itemID);
        }

        /// <summary>
        /// Get the balance for an item in the default staging storage
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public int GetStagedBalance(string itemID)
        {
            return GetBalance(itemID, k_defaultStagingStorage);
        }

        /// <summary>
        /// Balance for an item from the whole set of storages
        /// </summary>
        /// <param name="itemID"></param>
        /// <param name="stagingInventoryID"></param>
        /// <returns></returns>
        public int GetCombinedBalance(string itemID, string inventoryID = InventoryService.k_defaultStorage, string stagingInventoryID = InventoryService.k_defaultStagingStorage)
        {
            // Example: 3 units in the default storage and 2 in staging give a combined balance of
            // 5.
            var storages = new List<string> { inventoryID, stagingInventoryID };

            return GetCombinedBalance(itemID, storages);
        }

        public int GetCombinedBalance(string itemID, IList<string> storageIDs)
        {
            // Each listed ID is added separately, so a repeated ID is counted twice, and an
            // unknown ID creates an empty storage that adds 0.
            var balance = 0;
            foreach (var storageID in storageIDs)
            {
                balance += GetBalance(itemID, storageID);
            }
            return balance;
        }

        public void ConsolidateInventory(string inventoryID = InventoryService.k_defaultStorage, string stagingInventoryID = InventoryService.k_defaultStagingStorage)
        {
            var stagingStorages = new List<string> { stagingInventoryID };

            ConsolidateInventory(inventoryID, stagingStorages);
        }

        /// <summary>
        /// Move all the staged items onto the account
        /// </summary>
        /// <param name="accountID"></param>
        public void ConsolidateInventory(string accountID, IList<string> stagingStorageIDs)
        {
            //For every staging storage, move all its items into the account
            foreach (var s in stagingStorageIDs)
            {
                // GetItems returns a copy, so resetting the staging storage afterwards does not
                // empty stagedItems.
                var stagedItems = GetStorage(s).GetItems();

                // Items the account lacks are added as the same instances, so they are moved
                // rather than copied. Items the account already holds gain the staged amounts,
                // capped at the account item's maximum.
                GetStorage(accountID).DepositMultiple(stagedItems);

                // Clearing the staging storage after the deposit stops the same units from being
                // deposited again by a later consolidation.
                GetStorage(s).ResetData();
            }
            m_save = true;
        }
        #region Deposit
        public void Deposit(InventoryItem item, string inventoryID = InventoryService.k_defaultStorage)
        {
            var store = GetStorage(inventoryID);
            // The storage adds the item or tops up an existing one, and the service then marks
            // itself for saving on the next update.
            store.Deposit(item);
            m_save = true;
        }

        public void DepositMultiple(IList<InventoryItem> items, string inventoryID = InventoryService.k_defaultStorage)
        {
            var store = GetStorage(inventoryID);
            store.DepositMultiple(items);
            m_save = true;
        }
        #endregion Deposit

        #region Withdraw
        /// <summary>
        /// Withdraw the specified amount of the specified item
        /// </summary>
        /// <param name="itemID"></param>
        /// <param name="amount"></param>
        public void Withdraw(string itemID, int amount, string inventoryID = InventoryService.k_defaultStorage)
        {
            var store = GetStorage(inventoryID);
            // The storage reads the item with a dictionary indexer, so the item must already exist
            // in that storage.
            store.Withdraw(itemID, amount);
            m_save = true;
        }

        /// <summary>
        /// Withdraw the specified amount of the specified item
        /// </summary>
        /// <param name="item"></param>
        public void Withdraw(ItemAmount item, string inventoryID = InventoryService.k_defaultStorage)
        {
            Withdraw(item.m_itemID, item.m_amount, inventoryID);
        }

        public void WithdrawMultiple(IList<ItemAmount> items, string inventoryID = InventoryService.k_defaultStorage)
        {
            var store = GetStorage(inventoryID);
            // Each entry is withdrawn in list order, and one save is flagged for the whole batch.
            store.WithdrawMultiple(items);
            m_save = true;
        }

        #endregion Withdraw

        /// <summary>
        /// InventoryStorage.AddNewItem subscribes this to every stored item's OnDataUpdated, so a
        /// SetData call on any stored item schedules a save.
        /// </summary>
        public void OnDataUpdateEvent(InventoryItem item)
        {
            m_save = true;
        }

        #endregion Balance

        #endregion Public methods
    } 
}
