/*
 * Handles purchases reported complete by IAPService. On success it maps the purchase id to a
 * product id, loads that product's IAPData from the metadata loader, deposits its contents into
 * the player's default bank account, logs analytics transactions and then raises
 * OnPurchaseSuccessful. On failure it raises OnPurchaseFailed. The handler is subscribed in
 * OnCompleteInitialisation and removed in OnUnregister, so the service fields are only usable
 * after initialisation. Rewards are deposited before analytics are sent and before subscribers are
 * notified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CoreFramework;
using ActionExtension = CoreFramework.ActionExtension;

namespace Goth
{
    public class IapHandlerService : Service
    {
        /// <summary>
        /// These three fields are resolved in OnCompleteInitialisation and stay null until then.
        /// </summary>
        private FirstEncounterService m_encounterService;
        private BankService m_bankService;
        private IAPService m_iapService;

        /// <summary>
        /// Raised with the looked-up IAPData and the original purchase id, not the mapped product
        /// id.
        /// </summary>
        public event Action<IAPData, string> OnPurchaseSuccessful;
        public event Action OnPurchaseFailed;

        public override void OnCompleteInitialisation()
        {
            m_encounterService = GlobalDirector.Service<FirstEncounterService>();
            m_bankService = GlobalDirector.Service<BankService>();
            m_iapService = GlobalDirector.Service<IAPService>();
            // OnUnregister removes this subscription.
            m_iapService.OnPurchaseComplete += OnPurchaseComplete;
        }

        public override void OnUnregister()
        {
            m_iapService.OnPurchaseComplete -= OnPurchaseComplete;
        }

        void OnPurchaseComplete(string purchaseId, bool isSuccess, string transactionReceipt)
        {
            if (isSuccess == true)
            {
                HandleSuccessfulPurchase(purchaseId, transactionReceipt);
            }
            else
            {
                OnPurchaseFailed.SafeInvoke();
            }
        }

        void HandleSuccessfulPurchase(string purchaseId, string transactionReceipt)
        {
            // The product id defaults to the purchase id. If k_packToLocks has the purchase id as
            // a key, its mapped value is used for the metadata lookup instead.
            var productId = purchaseId;

            if (IAPUtils.k_packToLocks.ContainsKey(purchaseId) == true)
            {
                productId = IAPUtils.k_packToLocks[purchaseId];
            }

            IAPDataLoader loader = GlobalDirector.Service<MetadataService>().GetLoader<IAPData>() as IAPDataLoader;
            IAPData iapData = loader.GetItem(productId);
            DepositRewards(iapData);
            // Analytics receive the original purchase id rather than the mapped product id.
            SendAnalyticsEvents(iapData, purchaseId, transactionReceipt);
            OnPurchaseSuccessful.SafeInvoke(iapData, purchaseId);
        }

        void DepositRewards(IAPData iapData)
        {
            // Buying the starter pack sets the "StarterPackIAP" encounter flag, in addition to
            // depositing its contents.
            if (iapData.m_id.Equals("IAPPackStarter") == true)
            {
                m_encounterService.SetEncountered("StarterPackIAP", true);
            }

            // Each content pair is taken in the dictionary's enumeration order and deposited
            // separately.
            for (int i = 0; i < iapData.m_contents.Count; ++i)
            {
                KeyValuePair<IAPType, int> pair = iapData.m_contents.ElementAt(i);
                DepositReward(pair.Key, pair.Value);
            }
        }

        void DepositReward(IAPType type, int count)
        {
            // Every deposit in this method goes to the "DefaultPlayerBank" account.
            BankAccount account = m_bankService.GetAccount("DefaultPlayerBank");

            switch (type)
            {
                case IAPType.Grind:
                    account.Deposit("Grind", count);
                    break;
                case IAPType.Premium:
                    account.Deposit("Premium", count);
                    break;
                case IAPType.BoostHoover:
                    account.Deposit(BoostType.Hoover.ToString(), count);
                    break;
                case IAPType.BoostHP:
                    account.Deposit(BoostType.HP.ToString(), count);
                    break;
                case IAPType.BoostSeeker:
                    account.Deposit(BoostType.Seeker.ToString(), count);
                    break;
                // Energy ignores count and deposits the account's maximum Energy balance. With a
                // maximum of 5, a pack listing Energy 1 deposits 5.
                case IAPType.Energy:
                    int max = m_bankService.GetAccount("DefaultPlayerBank").GetMaximumBalance("Energy");
                    account.Deposit("Energy", max);
                    break;
                case IAPType.InfiniteEnergy:
                    // For infinite energy, count is passed to SetInfiniteEnergyEnd instead of
                    // being deposited.
                    GothEnergyService energyService = GlobalDirector.Service<EnergyService>() as GothEnergyService;
                    energyService.SetInfiniteEnergyEnd(count);
                    break;
                // NoAds deposits nothing here.
                case IAPType.NoAds:
                    break;
                // Each single-character purchase deposits one unit under the player name that
                // IAPTypeToPlayer returns.
                case IAPType.CharacterHank:
                case IAPType.CharacterPedro:
                case IAPType.CharacterWendy:
                    account.Deposit(IAPData.IAPTypeToPlayer(type).ToString(), 1);
                    break;
                // The Heroes bundle deposits one unit of each of the three characters.
                case IAPType.Heroes:
                    account.Deposit(PlayerType.Hank.ToString(), 1);
                    account.Deposit(PlayerType.Pedro.ToString(), 1);
                    account.Deposit(PlayerType.Wendy.ToString(), 1);
                    break;
                // Any other type deposits nothing and only logs an error.
                default:
                    Debug.LogErrorFormat("Unhandled reward to be deposited", type, count);
                    break;
            }
        }

        void SendAnalyticsEvents(IAPData iapData, string id, string transactionReceipt)
        {
            AnalyticsService analyticsService = GlobalDirector.Service<AnalyticsService>();
            analyticsService.LogParameter("impressionTrigger", "click");
            string contentString = AnalyticsUtils.ConstructIAPContentsString(iapData.m_contents);
            Dictionary<string, object> virtualCurrencyInfo = new Dictionary<string, object>();

            // Items with a premium cost are reported as hard currency spent. Otherwise the store
            // price is reported as real currency.
            if (iapData.m_premiumCost > 0)
            {
                virtualCurrencyInfo["virtualCurrencies"] = new List<object>()
                {
                    AnalyticsUtils.CreateVirtualCurrencyItem("hardcurrency", "PREMIUM", iapData.m_premiumCost)
                };
            }
            else
            {
                // Real (actual, non-virtual) currency in cents
                int realCurrencyCost = (int)(m_iapService.GetCost(iapData.m_id) * 1000) / 10;

                // The store price is multiplied by 1000, truncated to an int, then integer-divided
                // by 10. A price of 4.5 gives 4500 and then 450.
                virtualCurrencyInfo["realCurrency"] = new Dictionary<string, object>
                {
                    { "realCurrencyAmount", realCurrencyCost },
                    { "realCurrencyType", m_iapService.ISOCurrencyCode },
                };
            }

            // Both lists build up across loop iterations instead of being reset for each content
            // entry.
            List<object> itemsList = new List<object>();
            List<object> currenciesList = new List<object>();

            // LogTransaction is called once per content entry, each time with the lists built so
            // far. For contents Grind then Premium, the first log carries one currency and the
            // second carries both.
            for (int i = 0; i < iapData.m_contents.Count; ++i)
            {
                object item;
                KeyValuePair<IAPType, int> pair = iapData.m_contents.ElementAt(i);

                switch (pair.Key)
                {
                    case IAPType.Grind:
                        item = AnalyticsUtils.CreateVirtualCurrencyItem(
                            "softcurrency", "GRIND", pair.Value);
                        currenciesList.Add(item);
                        break;
                    case IAPType.Premium:
                        
                        // Recording the Premium purchase encounter here means
                        // RateService.AddLargeSatisfaction runs only when the encounter count
                        // reads exactly 1. This check runs once for each Premium entry.
                        m_encounterService.SetEncountered("PurchasePremiumCurrency",false);
                        if (m_encounterService.GetNumberOfTimesEcountered("PurchasePremiumCurrency") == 1)
                        {
                            RateService rate = GlobalDirector.Service<RateService>();
                            rate.AddLargeSatisfaction();
                        }

                        item = AnalyticsUtils.CreateVirtualCurrencyItem(
                            "hardcurrency", "PREMIUM", pair.Value);
                        currenciesList.Add(item);
                        break;
                    // Energy adds nothing to either list, but a transaction is still logged for
                    // this iteration.
                    case IAPType.Energy:
                        break;
                    default:
                        // Every other type becomes a transaction item named by GetItemName,
                        // carrying the full contents string.
                        string itemName = AnalyticsUtils.GetItemName(pair.Key);
                        item = AnalyticsUtils.CreateTransactionItem(itemName, contentString, pair.Value);
                        itemsList.Add(item);
                        break;
                }

                Dictionary<string, object> paramDictionary = new Dictionary<string, object>
                {
                    { "items", itemsList },
                    { "virtualCurrencies", currenciesList },
                };

                Dictionary<string, object> customDictionary = new Dictionary<string, object>();

                // The receipt is added only when it is non-empty. The product id is always
                // included.
                if (string.IsNullOrEmpty(transactionReceipt) == false)
                {
                    customDictionary["transactionReceipt"] = transactionReceipt;
                }

                customDictionary["productID"] = id;
                analyticsService.LogTransaction("use", paramDictionary, virtualCurrencyInfo, customDictionary, "PURCHASE");
            }
        }
    }
}
