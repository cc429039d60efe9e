using System;
using System.Collections.Generic;
using CoreFramework.Json;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// The balances of one named account, one CurrencyItem per currency, each with an optional
    /// maximum. Balances never go below 0 or above their maximum. Listeners of a currency hear
    /// every change of its balance. Serialised as {currencyID: CurrencyItem, ...}.
    /// </summary>
    public class BankAccount : ISerializable
    {
        #region Types
        /// <summary>
        /// The balance before and after a change.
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

        public delegate void BalanceChangedDelegate(string accountID, string currency, BalanceValues balanceValues);
        #endregion

        #region Fields
        private Dictionary<string, CurrencyItem> m_currencies = new Dictionary<string, CurrencyItem>();
        private Dictionary<string, BalanceChangedDelegate> m_listeners = new Dictionary<string, BalanceChangedDelegate>();
        #endregion

        #region Events
        /// <summary>
        /// Raised after any balance or maximum changes; BankService uses it to schedule a save of
        /// persistent accounts.
        /// </summary>
        public event Action<BankAccount> OnAccountChanged;
        #endregion

        #region Initialisers
        public BankAccount(string accountID, bool persistent)
        {
            m_id = accountID;
            m_persistent = persistent;
        }
        #endregion

        #region Properties
        public string m_id { get; private set; }
        /// <summary>
        /// Only persistent accounts are written to the save file.
        /// </summary>
        public bool m_persistent { get; set; }
        #endregion

        #region Balances
        /// <summary>
        /// Adds to the balance up to the currency's maximum; a deposit past it is cut to the
        /// maximum. A currency not held yet starts at 0 with no limit.
        /// </summary>
        public void Deposit(string currency, int amount)
        {
            SetBalance(currency, (long)GetBalance(currency) + amount);
        }

        /// <summary>
        /// Takes from the balance; withdrawing more than is held leaves 0.
        /// </summary>
        public void Withdraw(string currency, int amount)
        {
            long newBalance = (long)GetBalance(currency) - amount;
            if (newBalance < 0)
            {
                Debug.LogWarningFormat("Withdrawing {0} {1} from account {2} which only holds {3}", amount, currency, m_id, GetBalance(currency));
            }
            SetBalance(currency, newBalance);
        }

        /// <summary>
        /// 0 for a currency the account does not hold.
        /// </summary>
        public int GetBalance(string currency)
        {
            CurrencyItem currencyItem;
            return m_currencies.TryGetValue(currency, out currencyItem) ? currencyItem.m_value : 0;
        }

        public bool CanAfford(string currency, int amount)
        {
            return GetBalance(currency) >= amount;
        }

        /// <summary>
        /// int.MaxValue (CurrencyItem.k_unlimited) for a currency with no limit.
        /// </summary>
        public int GetMaximumBalance(string currency)
        {
            CurrencyItem currencyItem;
            return m_currencies.TryGetValue(currency, out currencyItem) ? currencyItem.m_maxValue : CurrencyItem.k_unlimited;
        }

        public bool HasBalanceLimit(string currency)
        {
            CurrencyItem currencyItem;
            return m_currencies.TryGetValue(currency, out currencyItem) && currencyItem.HasLimit();
        }

        /// <summary>
        /// A balance above the new maximum is cut down to it. CurrencyItem.k_unlimited removes the
        /// limit.
        /// </summary>
        public void SetCurrencyMaximum(string currency, int maximum)
        {
            CurrencyItem currencyItem = GetOrCreateCurrencyItem(currency);
            int previousMaximum = currencyItem.m_maxValue;
            currencyItem.SetMaxValue(Mathf.Max(0, maximum));

            if (currencyItem.m_value > currencyItem.m_maxValue)
            {
                SetBalance(currency, currencyItem.m_maxValue);
            }
            else if (previousMaximum != currencyItem.m_maxValue)
            {
                OnAccountChanged.SafeInvoke(this);
            }
        }

        /// <summary>
        /// Gives the account's own item for the currency (its value and maximum change as the
        /// account does), or false and null when the currency is not held.
        /// </summary>
        public bool GetCurrencyItem(string currency, out CurrencyItem currencyItem)
        {
            return m_currencies.TryGetValue(currency, out currencyItem);
        }

        /// <summary>
        /// Empties the account: every currency and its maximum is dropped. Listeners stay, and
        /// those of a non-zero balance hear it fall to 0.
        /// </summary>
        public void ResetData()
        {
            List<CurrencyItem> oldItems = new List<CurrencyItem>(m_currencies.Values);
            m_currencies.Clear();

            foreach (CurrencyItem oldItem in oldItems)
            {
                if (oldItem.m_value != 0)
                {
                    NotifyListeners(oldItem.m_currencyID, oldItem.m_value, 0);
                }
            }

            OnAccountChanged.SafeInvoke(this);
        }
        #endregion

        #region Listeners
        public void AddCurrencyListener(string currency, BalanceChangedDelegate listener)
        {
            BalanceChangedDelegate listeners;
            m_listeners.TryGetValue(currency, out listeners);
            m_listeners[currency] = listeners + listener;
        }

        public void RemoveCurrencyListener(string currency, BalanceChangedDelegate listener)
        {
            BalanceChangedDelegate listeners;
            if (m_listeners.TryGetValue(currency, out listeners))
            {
                listeners -= listener;
                if (listeners == null)
                {
                    m_listeners.Remove(currency);
                }
                else
                {
                    m_listeners[currency] = listeners;
                }
            }
        }
        #endregion

        #region ISerializable implementation
        public object Serialize()
        {
            var root = new JsonDictionary();
            foreach (KeyValuePair<string, CurrencyItem> kvPair in m_currencies)
            {
                root.Add(kvPair.Key, kvPair.Value.Serialize());
            }
            return root;
        }

        /// <summary>
        /// Replaces the account's currencies with the data's. The account object stays the same,
        /// so references held by callers and the listeners keep working; listeners hear every
        /// balance the load changes.
        /// </summary>
        public void Deserialize(object data)
        {
            Dictionary<string, object> root = JsonWrapper.AsDictionary(data);

            Dictionary<string, CurrencyItem> oldItems = new Dictionary<string, CurrencyItem>(m_currencies);
            m_currencies.Clear();

            foreach (KeyValuePair<string, object> kvPair in root)
            {
                CurrencyItem currencyItem = new CurrencyItem();
                currencyItem.Deserialize(kvPair.Value);
                // The key names the currency even when the entry's own id is missing.
                if (string.IsNullOrEmpty(currencyItem.m_currencyID))
                {
                    currencyItem = new CurrencyItem(kvPair.Key, currencyItem.m_value, currencyItem.m_maxValue);
                }
                m_currencies[kvPair.Key] = currencyItem;
            }

            foreach (KeyValuePair<string, CurrencyItem> kvPair in oldItems)
            {
                int newValue = GetBalance(kvPair.Key);
                if (kvPair.Value.m_value != newValue)
                {
                    NotifyListeners(kvPair.Key, kvPair.Value.m_value, newValue);
                }
            }

            foreach (KeyValuePair<string, CurrencyItem> kvPair in m_currencies)
            {
                if (!oldItems.ContainsKey(kvPair.Key) && kvPair.Value.m_value != 0)
                {
                    NotifyListeners(kvPair.Key, 0, kvPair.Value.m_value);
                }
            }
        }
        #endregion

        #region Private Methods
        private CurrencyItem GetOrCreateCurrencyItem(string currency)
        {
            CurrencyItem currencyItem;
            if (!m_currencies.TryGetValue(currency, out currencyItem))
            {
                currencyItem = new CurrencyItem(currency, 0);
                m_currencies.Add(currency, currencyItem);
            }
            return currencyItem;
        }

        /// <summary>
        /// Clamps to 0 and the currency's maximum, stores and notifies when the balance changes.
        /// </summary>
        private void SetBalance(string currency, long balance)
        {
            CurrencyItem currencyItem = GetOrCreateCurrencyItem(currency);
            int previous = currencyItem.m_value;
            int current = (int)Math.Max(0L, Math.Min(balance, currencyItem.m_maxValue));

            if (previous != current)
            {
                currencyItem.SetValue(current);
                NotifyListeners(currency, previous, current);
                OnAccountChanged.SafeInvoke(this);
            }
        }

        private void NotifyListeners(string currency, int previous, int current)
        {
            BalanceChangedDelegate listeners;
            if (m_listeners.TryGetValue(currency, out listeners) && listeners != null)
            {
                listeners(m_id, currency, new BalanceValues(previous, current));
            }
        }
        #endregion
    }
}
