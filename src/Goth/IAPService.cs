/*
 * Manages in-app purchases over the PSDK billing plugin: it builds a table of store products,
 * tracks a purchase state and the current transaction, and reports results through events. As a
 * framework service it first gathers other services and starts preloading store data.
 * IsServiceReady then creates the store UI controller, and StartInitialisedState subscribes to
 * PSDK billing callbacks. InitialiseBilling asks PSDK to start billing, and OnInitialized fills
 * m_availableItems and sets m_state. PurchaseItem either starts a store purchase, finished later
 * in OnPurchaseProcess, or spends premium currency at once; both paths report through
 * OnPurchaseComplete.
 */
using CoreFramework;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;


namespace Goth
{
    public sealed class IAPService : CoreFramework.Service
    {
        #region Public
        /// <summary>
        /// Record of one purchase attempt. OnPurchaseProcess moves it from Pending to Completed,
        /// Failed or Cancelled, and stores the PSDK error for the last two.
        /// </summary>
        public class Transaction
        {
            public enum State
            {
                Pending,
                Completed,
                Failed,
                Cancelled
            }

            public IAPService.IAPProduct PurchaseProduct;
            public State CurrentState;
            public TabTale.BillerErrors FailReason;
        }

        /// <summary>
        /// Store product as cached in m_availableItems during billing initialisation, combining IDs
        /// from IAPUtils with the price and currency reported by PSDK.
        /// </summary>
        public class IAPProduct
        {
            public string StoreProductId;                   // ServerId on Android, InternalId on iOS
            public string ProductId;                        // Internal Id
            public string LocalisedPriceString;             // Localised Price as a string, e.g. "9.99"
            public decimal LocalisedPrice;
            public string IsoCurrencySymbol;
            /// <summary>
            /// Key of this product in m_availableItems: the value IAPUtils.k_packToLocks gives for
            /// ProductId. PurchaseItem matches IAPData.m_id against it.
            /// </summary>
            public string MetaDataId;
            /// <summary>
            /// CheckPurchases skips consumable products when scanning for owned items.
            /// </summary>
            public bool ConsumablePurchase;

            public IAPProduct(string storeId, string id, string localisedPriceString, decimal localisedPrice, string isoSymbol, string metadataId, bool consumablePurchase)
            {
                StoreProductId = storeId;
                ProductId = id;
                LocalisedPriceString = localisedPriceString;
                LocalisedPrice = localisedPrice;
                IsoCurrencySymbol = isoSymbol;
                MetaDataId = metadataId;
                ConsumablePurchase = consumablePurchase;
            }
        }

        /// <summary>
        /// Service-level purchase state held in m_state. PurchaseItem proceeds only in
        /// ReadyToPurchase unless the item has a positive premium cost. OnPurchaseProcess raises
        /// OnPurchaseComplete only outside Restoring.
        /// </summary>
        public enum State
        {
            None,
            Initialising,
            InitialiseFailed,
            InitialiseFailedDisabled,
            ReadyToPurchase,
            Purchasing,
            Restoring
        }

        /// <summary>
        /// Arguments are an item ID, success, and a receipt that is non-empty only for a successful
        /// store purchase. The ID is iapData.m_id on the immediate paths, and the result of
        /// IAPUtils.ConvertToInternalProductId after a store callback.
        /// </summary>
        public event System.Action<string, bool, string> OnPurchaseComplete;
        public event System.Action<bool> OnRestorePurchasesComplete;
        /// <summary>
        /// True only when initialisation ends in ReadyToPurchase, or at once when PSDK billing was
        /// already initialised.
        /// </summary>
        public event System.Action<bool> OnBillingInitialised;

        /// <summary>
        /// Set from the first product ConstructAvailableItems adds, and only while still empty.
        /// </summary>
        public string ISOCurrencyCode { get; private set; }
        #endregion

        #region Service

        /// <summary>
        /// Looks up the services this one depends on and starts preloading store data;
        /// IsServiceReady polls the outcome.
        /// </summary>
        public override void OnCompleteInitialisation()
        {
            m_audioService = GlobalDirector.Service<CoreFramework.AudioService>() as GothAudioService;
            m_bankService = GlobalDirector.Service<CoreFramework.BankService>();
            m_iapDataLoader = GlobalDirector.Service<CoreFramework.MetadataService>().GetLoader<IAPData>() as IAPDataLoader;
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();

            // If the identifiers table asset is missing, the error is logged and
            // m_identifiersTable stays null.
            TextAsset iapIdAsset = Resources.Load(k_pathIAPIdentifiersTable) as TextAsset;
            if (iapIdAsset == null)
            {
                Debug.LogErrorFormat("Failed to load IAP identifiers table");
            }
            else
            {
                m_identifiersTable = new IAPIdentifiersTable(iapIdAsset);
            }

            m_storeFactory = GlobalDirector.Factory<StoreFactory>();
            GlobalDirector.ExecuteCoroutine(m_storeFactory.PreloadData());
        }

        /// <summary>
        /// Undoes the subscriptions made in StartInitialisedState, then disposes the store
        /// controller that IsServiceReady created.
        /// </summary>
        public override void OnUnregister()
        {
            var psdkEvents = TabTale.Plugins.PSDK.PsdkSingleton<TabTale.Plugins.PSDK.PsdkEventSystem>.Instance;
            if( psdkEvents != null )
            {
                psdkEvents.onBillingInit -= OnInitialized;
                psdkEvents.onBillingPurchased -= OnPurchaseProcess;
                psdkEvents.onBillingPurchaseRestored -= OnRestoreComplete;

            }
            m_storeController.Dispose();
        }

        /// <summary>
        /// Returns false until the store factory finishes the preload started in
        /// OnCompleteInitialisation. Each call that sees preloaded data creates a store controller
        /// and stores it in m_storeController, which StartInitialisedState and ServiceUpdate then
        /// use.
        /// </summary>
        public override bool IsServiceReady()
        {
            if (m_storeFactory.PreLoadedData)
            {
                m_storeController = m_storeFactory.CreateStore();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Callbacks must be attached before billing starts; otherwise OnInitialized never runs and
        /// m_state stays Initialising.
        /// </summary>
        public override void StartInitialisedState()
        {
            var psdkEvents = TabTale.Plugins.PSDK.PsdkSingleton<TabTale.Plugins.PSDK.PsdkEventSystem>.Instance;
            psdkEvents.onBillingInit += OnInitialized;
            psdkEvents.onBillingPurchased += OnPurchaseProcess;
            psdkEvents.onBillingPurchaseRestored += OnRestoreComplete;

            m_storeController.Initialise();
        }

        public override void ServiceUpdate()
        {
            // The controller exists only after IsServiceReady has seen preloaded data, so updates
            // are skipped until then.
            if (m_storeController != null)
                m_storeController.Update();
        }
        #endregion

        #region Private
        private const string k_pathIAPIdentifiersTable = "Metadata/IAPIdentifiers";
        private StoreFactory m_storeFactory;
        private CoreFramework.BankService m_bankService;
        private IAPDataLoader m_iapDataLoader;
        private GothAudioService m_audioService;
        private AnalyticsService m_analyticsService;
        /// <summary>
        /// Purchasable products keyed by metadata ID, filled by ConstructAvailableItems.
        /// </summary>
        private Dictionary<string, IAPProduct> m_availableItems = new Dictionary<string, IAPProduct>();
        private IAPIdentifiersTable m_identifiersTable;
        private StoreUIController m_storeController;
        /// <summary>
        /// The latest purchase or restore attempt; each store purchase replaces it, and restore
        /// completion clears it.
        /// </summary>
        private Transaction m_currentTransaction;
        /// <summary>
        /// Starts as Initialising; OnInitialized records the outcome of billing setup.
        /// </summary>
        private State m_state = State.Initialising;
        #endregion


        public State GetState()
        {
            return m_state;
        }

		/// <summary>
		/// This and the following PSDK queries return false when PSDK billing is unavailable.
		/// </summary>
		public bool IsInitialied()
		{
			bool isInitialised = false;
			var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
			if (psdkBilling != null)
			{
				isInitialised = psdkBilling.IsInitialised();
			}
			return isInitialised;
		}

		public bool IsPurchaseInProgress()
		{
			bool isPurchasing = false;
			var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
			if (psdkBilling != null)
			{
				isPurchasing = psdkBilling.IsPurchaseInProgress();
			}
			return isPurchasing;
		}

        public bool IsOwned(string iapID)
        {
			bool isOwned = false;
			var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
			if (psdkBilling != null)
			{
				isOwned = psdkBilling.IsPurchased(iapID);
			}
			return isOwned;
        }

        public bool IsConsumable(string iapId)
        {
			bool isConsumable = false;
			var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
			if (psdkBilling != null)
			{
				isConsumable = psdkBilling.IsConsumable(iapId);
			}
			return isConsumable;
		}

		public bool IsNoAdsItem(string iapId)
		{
			bool isNoAds = false;
			var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
			if (psdkBilling != null)
			{
				isNoAds = psdkBilling.IsNoAdsItem(iapId);
			}
			return isNoAds;
		}

        /// <summary>
        /// If billing is already initialised, OnInitialized does not run again: listeners get true
        /// at once, and m_availableItems keeps what the earlier initialisation built. Otherwise the
        /// result arrives later through onBillingInit.
        /// </summary>
        public void InitialiseBilling()
        {
            if (IsInitialied() == false)
            {
                m_state = State.Initialising;

                var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
				psdkBilling.InitBilling();
			}
            else
            {
				if( OnBillingInitialised != null )
					OnBillingInitialised(true);
            }
        }
        /// <summary>
        /// Handles the PSDK billing init result. NO_ERROR builds the product table, applies owned
        /// non-consumables and ends in ReadyToPurchase. PURCHASING_UNAVAILABLE does the same work
        /// but ends in InitialiseFailedDisabled. Any other error sets InitialiseFailed without
        /// building products. Listeners receive true only for ReadyToPurchase.
        /// </summary>
        private void OnInitialized(TabTale.BillerErrors error)
        {
            switch (error)
            {
                case TabTale.BillerErrors.NO_ERROR:
                    ConstructAvailableItems();
                    CheckPurchases();
                    m_state = State.ReadyToPurchase;
                    break;

                case TabTale.BillerErrors.PURCHASING_UNAVAILABLE:
                    ConstructAvailableItems();
                    CheckPurchases();
                    
                    // Cater for online / offline or sandbox account.
                    m_state = State.ReadyToPurchase;
                    m_state = State.InitialiseFailedDisabled;
                    break;

                default:
                    m_state = State.InitialiseFailed;
                    break;
            }

            Debug.LogWarningFormat("Billing service OnInitialized: {0}", m_state.ToString());

			if( OnBillingInitialised != null )
				OnBillingInitialised( m_state == State.ReadyToPurchase);
        }

        /// <summary>
        /// Chooses between a store purchase and a premium-currency purchase. The store path needs
        /// the item ID in m_availableItems; the state becomes Purchasing and the result arrives via
        /// OnPurchaseProcess. The currency path withdraws from the "Premium" balance and reports at
        /// once. For example, with billing failed, m_premiumCost 50 and a balance of 80, the
        /// balance drops to 30 and OnPurchaseComplete(id, true, "") fires; with a balance of 30 it
        /// reports false.
        /// </summary>
        public void PurchaseItem(IAPData iapData)
        {
            // only purchase via IAP if it has a server id. otherwise not for sale so this is an older connection with data
            // which is mapped to no IAP short cut
            // the 'Premium' type cost in meta data cannot be purchased with currency so set to '-1'
            // if there's no iap server id & no cost to buy with currency this will block the code
            if (m_state == State.ReadyToPurchase || iapData.m_premiumCost > 0)
            {
                BankAccount account = m_bankService.GetAccount("DefaultPlayerBank");
                if (m_availableItems.ContainsKey(iapData.m_id))
                {
					var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
                    if (psdkBilling != null)
                    {
                        IAPProduct productToPurchase = m_availableItems[iapData.m_id];
                        // Set before the PSDK call so OnPurchaseProcess can update this
                        // transaction however the purchase ends.
                        m_currentTransaction = new Transaction()
                        {
                            CurrentState = Transaction.State.Pending,
                            PurchaseProduct = productToPurchase
                        };
                        m_state = State.Purchasing;

                        psdkBilling.PurchaseItem(productToPurchase.StoreProductId);
                    }
                    else
                    {
                        StoreDebugController.LogMsg("Unable to fetch billing Service");
						if (OnPurchaseComplete != null)
							OnPurchaseComplete(iapData.m_id, false, string.Empty);
                    }
                }
                else
                {
                    // Purchase not available, try buy with currency
                    int premiumCost = iapData.m_premiumCost;
                    // An invalid premium cost marks an item that cannot be bought with currency.
                    if (premiumCost == IAPData.k_invalidPremiumCost)
                    {
                        // The live ID is computed only for the log message.
                        string serverId = IAPUtils.ConvertToLiveProductId(iapData.m_id);
                        StoreDebugController.LogMsg(string.Format("Invalid purchase attempted. ProductId: {0} ServerId: {1}", iapData.m_id, serverId));
						if (OnPurchaseComplete != null)
							OnPurchaseComplete(iapData.m_id, false, string.Empty);
                    }
                    else if (account.CanAfford("Premium", premiumCost))
                    {
                        // The withdrawal happens only after CanAfford succeeded for the same
                        // currency and amount.
                        account.Withdraw("Premium", premiumCost);
                        m_audioService.Play2DSound("PremiumCurrency", 0);
						if (OnPurchaseComplete != null)
							OnPurchaseComplete(iapData.m_id, true, string.Empty);
                    }
                    else
                    {
                        Debug.LogWarning("Cannot Afford");
						if (OnPurchaseComplete != null)
							OnPurchaseComplete(iapData.m_id, false, string.Empty);
                    }
                }

            }
            else
            {
                StoreDebugController.LogMsg(string.Format("Invalid purchase state: {0}", m_state.ToString()));
				if (OnPurchaseComplete != null)
					OnPurchaseComplete(iapData.m_id, false, string.Empty);
            }
        }

		/// <summary>
		/// Handles a PSDK purchase callback. Success marks the transaction Completed, reports the
		/// purchase to PSDK analytics with localised price and currency, and permanently disables
		/// ads for a No-Ads product. Failed and Cancelled store the PSDK error on the transaction.
		/// Result codes outside these three leave the transaction untouched and count as failure.
		/// </summary>
		private void OnPurchaseProcess(TabTale.PurchaseIAPResult result)
		{
			bool success = (result.result == TabTale.PurchaseIAPResultCode.Success);
			switch (result.result)
			{
				case TabTale.PurchaseIAPResultCode.Success:
					if (m_currentTransaction != null)
					{
						m_currentTransaction.CurrentState = Transaction.State.Completed;
					}

					// special handling IAPs
					string localisedPrice = result.purchasedItem.localizedPrice;
					string currency = result.purchasedItem.currency;
					var analyticsService = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetAnalyticsService();
					if (analyticsService != null)
					{
						analyticsService.ReportPurchase(localisedPrice, currency, result.purchasedItem.id);
					}

					if (IsNoAdsItem(result.purchasedItem.id))
					{
						AdsService adsService = GlobalDirector.Service<AdsService>();
						adsService.DisableAdsPermanently();
					}

					break;

				case TabTale.PurchaseIAPResultCode.Failed:
					// IAP failed during process
					if (m_currentTransaction != null)
					{
						m_currentTransaction.CurrentState = Transaction.State.Failed;
						m_currentTransaction.FailReason = result.error;
					}

					break;

				case TabTale.PurchaseIAPResultCode.Cancelled:
					// IAP cancelled during process
					if (m_currentTransaction != null)
					{
						m_currentTransaction.CurrentState = Transaction.State.Cancelled;
						m_currentTransaction.FailReason = result.error;
					}

					break;
			}

			// During a restore the state and listeners are left alone, because OnRestoreComplete
			// resets the state. Otherwise the store ID is converted back to an internal ID for
			// listeners, and the receipt is passed only on success.
			if ( m_state != State.Restoring)
            {
                m_state = State.ReadyToPurchase;

                string metadataId = IAPUtils.ConvertToInternalProductId(result.purchasedItem.id);
                string receipt = string.Empty;
                if (success)
                    receipt = result.purchasedItem.receipt;

				if (OnPurchaseComplete != null)
					OnPurchaseComplete(metadataId, success, receipt);
            }
		}

        /// <summary>
        /// No restore is performed. The transaction is cleared and the restore completes
        /// synchronously with false, so OnRestorePurchasesComplete(false) fires and m_state becomes
        /// ReadyToPurchase before this returns. The cleared m_currentTransaction is returned, which
        /// is null unless a listener started a new purchase in between.
        /// </summary>
        public Transaction RestorePurchases()
        {
            Debug.LogWarning("Restore Purchase unavailable...");
            m_currentTransaction = null;
            OnRestoreComplete(false);

            return m_currentTransaction;
        }

        public void ClearTransactions()
        {
            var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
            if (psdkBilling != null)
            {
                psdkBilling.ClearTransactions();
            }
        }

        /// <summary>
        /// Passes iapId to PSDK unchanged; GetFormattedCost converts an internal ID to its live ID
        /// before calling this. Returns an empty string when billing is unavailable.
        /// </summary>
        public string GetLocalisedCost(string iapId)
        {
            string localisedCost = string.Empty;
            var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
            if (psdkBilling != null)
            {
                localisedCost = psdkBilling.GetLocalizedPriceString(iapId);
            }
            return localisedCost;
        }

        /// <summary>
        /// Converts the internal ID to its live store ID first; returns 0 when billing is
        /// unavailable.
        /// </summary>
        public decimal GetCost(string iapId)
        {
            decimal cost = 0;
            var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
            if (psdkBilling != null)
            {
                string productId = IAPUtils.ConvertToLiveProductId(iapId);
                cost = psdkBilling.GetPriceInLocalCurrency(productId);
            }
            return cost;
        }

        public string GetFormattedCost(string iapId)
        {
            string productId = IAPUtils.ConvertToLiveProductId(iapId);
            return GetLocalisedCost(productId);
        }

        /// <summary>
        /// Sets the three shop parameters before logging shopEntered, then opens the store at
        /// targetCategory with LastCategoryMode.Override.
        /// </summary>
        public void ShowStore(IAPType targetCategory)
        {
            m_analyticsService.LogParameter("shopID", "storeMain");
            m_analyticsService.LogParameter("shopName", "storeMain");
            m_analyticsService.LogParameter("shopType", "mainStore");
            m_analyticsService.LogEvent("shopEntered", null, false);
            m_storeController.ShowStore(targetCategory, LastCategoryMode.Override);
        }

        public bool IsStoreOpen()
        {
            return m_storeController.IsStoreOpen();
        }

        public bool WasStoreJustDismissed()
        {
            // Time.time stays constant within a Unity frame, so this is true only in the frame the
            // controller recorded as the store's hide time.
            return Time.time == m_storeController.m_timeStoreHidden;
        }

        /// <summary>
        /// Returns the character's premium currency cost from IAP metadata, looked up by the
        /// IAPType enum name. Any player type mapping outside the three character types, or lacking
        /// metadata, logs an error and gives 0.
        /// </summary>
        public int GetCharacterCost(PlayerType playerType)
        {
            IAPType iapType = IAPData.PlayerTypeToIAP(playerType);
            IAPData iapData = null;

            switch (iapType)
            {
                case IAPType.CharacterHank:
                case IAPType.CharacterPedro:
                case IAPType.CharacterWendy:
                    iapData = m_iapDataLoader.GetItem(iapType.ToString());
                    break;

                default:
                    Debug.LogErrorFormat("Unhandled IAP type: {0}", iapType);
                    break;
            }

            int cost = 0;
            if (iapData == null)
            {
                Debug.LogErrorFormat("Failed to find data for IAP type: {0}", iapType);
            }
            else
            {
                cost = iapData.m_premiumCost;
            }

            return cost;
        }

        /// <summary>
        /// Puts the service into Restoring and asks PSDK to restore, with a pending transaction
        /// that has no product. While Restoring, OnPurchaseProcess does not raise
        /// OnPurchaseComplete, and onBillingPurchaseRestored later calls OnRestoreComplete. Returns
        /// null without changing state if billing is unavailable.
        /// </summary>
        private Transaction RestoreiOSPurchases()
        {
            Transaction result = null;

			var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
			if (psdkBilling != null)
            {
                m_state = State.Restoring;

                result = new Transaction();
                result.PurchaseProduct = null;
                result.CurrentState = Transaction.State.Pending;

                psdkBilling.RestorePurchases();
            }

            return result;
        }

        /// <summary>
        /// Sets ReadyToPurchase whatever the outcome of billing initialisation, so a later
        /// PurchaseItem passes its state check. Owned non-consumables are re-applied before
        /// listeners are told.
        /// </summary>
        private void OnRestoreComplete(bool result)
        {
            m_state = State.ReadyToPurchase;
            m_currentTransaction = null;

            // This confirms that the purchases have been added back in.
            CheckPurchases();

			if (OnRestorePurchasesComplete != null)
				OnRestorePurchasesComplete(result);
        }

        #region Helper
        /// <summary>
        /// Builds the product table from every internal ID IAPUtils returns. Each ID is converted
        /// to its live store ID and to a metadata ID through IAPUtils.k_packToLocks, whose indexer
        /// throws if an internal ID has no entry. Entries are written by metadata ID, so a later ID
        /// with the same metadata ID replaces the earlier one.
        /// </summary>
        private void ConstructAvailableItems()
        {
			var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
			if (psdkBilling == null)
			{
				StoreDebugController.LogMsg("ConstructAvailableItems - billings service unavailable");
				return;
			}

            // populate all possible products
            string[] internalIDs = IAPUtils.GetInternalProductIds();

            for (int i = 0; i < internalIDs.Length; i++)
            {
                string productId = IAPUtils.ConvertToLiveProductId(internalIDs[i]);
                string metadataID = IAPUtils.k_packToLocks[internalIDs[i]];

				decimal realPrice = psdkBilling.GetPriceInLocalCurrency(productId);
                // Only add an item if it is valid
                if( UnityEngine.Application.isEditor || realPrice > 0)
                {
					bool consumable = IAPUtils.IsConsumableID(internalIDs[i]);
					m_availableItems[metadataID] = new IAPProduct(productId, internalIDs[i], psdkBilling.GetLocalizedPriceString(productId), realPrice, psdkBilling.GetISOCurrencySymbol(productId), metadataID, consumable);
					if (string.IsNullOrEmpty(ISOCurrencyCode))
						ISOCurrencyCode = psdkBilling.GetISOCurrencySymbol(productId);
				}
                else
                {
                    StoreDebugController.LogMsg(string.Format("Unable to create item for id: {0}", internalIDs[i]));
                }
            }
        }

        /// <summary>
        /// Scans only non-consumable products the store reports as purchased, logging each one and
        /// permanently disabling ads for a No-Ads product. Other owned items are only logged.
        /// Nothing happens when billing is unavailable or the product table is empty.
        /// </summary>
        void CheckPurchases()
        {
			var psdkBilling = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetBilling();
			if (psdkBilling != null && m_availableItems.Count > 0)
            {
                foreach (KeyValuePair<string, IAPProduct> kvp in m_availableItems)
                {
                    if ( kvp.Value.ConsumablePurchase == false && psdkBilling.IsPurchased(kvp.Value.StoreProductId))
                    {
                        UnityEngine.Debug.LogWarning(string.Format("IAP Restored: {0}", kvp.Value.MetaDataId));
                        // no adds removes ads
						if (IsNoAdsItem(kvp.Value.StoreProductId))
                        {
							AdsService adsService = GlobalDirector.Service<AdsService>();
							adsService.DisableAdsPermanently();
                        }
                    }
                }
            }
        }
        #endregion
    }
} // Goth
