using System.Collections.Generic;
using CoreFramework.Json;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// Keeps the named currency accounts. The player's account, "DefaultPlayerBank", always exists
    /// and is persistent. Persistent accounts are written to one encrypted save file: a change sets
    /// a flag and the save happens on the next ServiceUpdate, so several changes in one frame make
    /// one save. Without a save file the accounts start from the bundled default bank data.
    /// </summary>
    public abstract class BankService : Service, ISavable, ISerializable
    {
        #region Constants
        public const string k_defaultAccountID = "DefaultPlayerBank";

        private const bool k_encrypted = true;
        private const string k_filePath = "BankData.json";
        private const string k_bankDefaultResourcePath = "Metadata/StartupSaveData/DefaultBankData";
        #endregion

        #region Fields
        private Dictionary<string, BankAccount> m_accounts = new Dictionary<string, BankAccount>();
        private bool m_save = false;
        /// <summary>
        /// No save is scheduled before the saved or default data has been read, so an early change
        /// can never overwrite the player's file with a bank that was not loaded yet.
        /// </summary>
        private bool m_dataLoaded = false;
        #endregion

        #region Initialisers
        protected BankService()
        {
            CreateAccount(k_defaultAccountID, true);
            RegisterSavable();
        }
        #endregion

        #region Service Methods
        public override void ServiceUpdate()
        {
            if (m_save && m_dataLoaded)
            {
                // Cleared before saving, so a change made during the save schedules another one.
                m_save = false;
                Save();
            }
        }
        #endregion

        #region Accounts
        /// <summary>
        /// An unknown id is logged and created as a non-persistent account, so callers always get
        /// an account.
        /// </summary>
        public BankAccount GetAccount(string accountID)
        {
            BankAccount account;
            if (!m_accounts.TryGetValue(accountID, out account))
            {
                Debug.LogWarningFormat("Bank account {0} does not exist, creating it", accountID);
                account = CreateAccount(accountID, false);
            }
            return account;
        }

        /// <summary>
        /// Creating an id that exists returns the existing account; asking for it persistent then
        /// makes it persistent.
        /// </summary>
        public BankAccount CreateAccount(string accountID, bool persistent)
        {
            BankAccount account;
            if (m_accounts.TryGetValue(accountID, out account))
            {
                if (persistent && !account.m_persistent)
                {
                    account.m_persistent = true;
                    m_save = true;
                }
            }
            else
            {
                account = new BankAccount(accountID, persistent);
                account.OnAccountChanged += OnAccountChanged;
                m_accounts.Add(accountID, account);
                if (persistent)
                {
                    m_save = true;
                }
            }
            return account;
        }
        #endregion

        #region Balances
        public void Deposit(string currency, int amount, string accountID = k_defaultAccountID)
        {
            GetAccount(accountID).Deposit(currency, amount);
        }

        /// <summary>
        /// Deposits the item's value of its currency.
        /// </summary>
        public void Deposit(CurrencyItem currencyItem, string accountID = k_defaultAccountID)
        {
            GetAccount(accountID).Deposit(currencyItem.m_currencyID, currencyItem.m_value);
        }

        public void DepositMultiple(Dictionary<string, int> currencies, string accountID = k_defaultAccountID)
        {
            BankAccount account = GetAccount(accountID);
            foreach (KeyValuePair<string, int> kvPair in currencies)
            {
                account.Deposit(kvPair.Key, kvPair.Value);
            }
        }

        public void Withdraw(string currency, int amount, string accountID = k_defaultAccountID)
        {
            GetAccount(accountID).Withdraw(currency, amount);
        }

        public int GetBalance(string currency, string accountID = k_defaultAccountID)
        {
            return GetAccount(accountID).GetBalance(currency);
        }
        #endregion

        #region ISerializable implementation
        /// <summary>
        /// {accountID: {currencyID: CurrencyItem}} for the persistent accounts only.
        /// </summary>
        public object Serialize()
        {
            var root = new JsonDictionary();
            foreach (KeyValuePair<string, BankAccount> kvPair in m_accounts)
            {
                if (kvPair.Value.m_persistent)
                {
                    root.Add(kvPair.Key, kvPair.Value.Serialize());
                }
            }
            return root;
        }

        /// <summary>
        /// Accounts in the data are filled in place (callers may already hold them) and unknown
        /// ones are created as persistent. Accounts not in the data are left as they are.
        /// </summary>
        public void Deserialize(object data)
        {
            Dictionary<string, object> root = JsonWrapper.AsDictionary(data);
            foreach (KeyValuePair<string, object> kvPair in root)
            {
                BankAccount account = CreateAccount(kvPair.Key, true);
                account.Deserialize(kvPair.Value);
            }
        }
        #endregion

        #region ISavable implementation
        public bool Load()
        {
            bool wasLoaded = false;
            if (FileSystem.DoesFileExist(k_filePath, FileSystem.Location.Persistent))
            {
                var root = JsonWrapper.ParseJsonFile(k_filePath, k_encrypted);
                Deserialize(root);
                wasLoaded = true;
                m_dataLoaded = true;
                // Loading is not a change; what was just read needs no save.
                m_save = false;
            }
            return wasLoaded;
        }

        /// <summary>
        /// Saves the persistent accounts. Without immediate the file is written on the save thread.
        /// </summary>
        public void Save(bool immediate = false)
        {
            var data = (Dictionary<string, object>)Serialize();
            GlobalDirector.Service<SaveDataService>().Save(k_filePath, data, immediate, k_encrypted);
        }

        public void RegisterSavable()
        {
            GlobalDirector.Service<SaveDataService>().RegisterSavable(this);
        }

        /// <summary>
        /// Reads the bundled default bank data, in the save file's format (the place to give the
        /// player's starting balances and limits, such as the energy maximum). Without it the
        /// accounts stay empty.
        /// </summary>
        public void LoadDefaultData()
        {
            var asset = Resources.Load<TextAsset>(k_bankDefaultResourcePath);
            if (asset != null)
            {
                object root = JsonWrapper.ParseJsonFromTextAsset(asset);
                Deserialize(root);
            }
            else
            {
                Debug.LogWarningFormat("Failed to load default bank data at '{0}'", k_bankDefaultResourcePath);
            }
            m_dataLoaded = true;
        }

        public string GetRelativeFilePath()
        {
            return k_filePath;
        }
        #endregion

        #region Private Methods
        private void OnAccountChanged(BankAccount account)
        {
            if (account.m_persistent)
            {
                m_save = true;
            }
        }
        #endregion
    }
}
