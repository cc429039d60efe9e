/*
 * Drives the store screen through a five-state machine whose entry callbacks switch the view
 * between its hidden, loading, list-building, revealed and purchasing looks. Opening the store
 * enters Loading, starts billing setup and waits for its callback or a 15-second real-time
 * timeout; either one runs Refresh, which filters and sorts the IAP catalogue for the player,
 * hands it to the view and moves on to Revealed. Items priced in Premium currency go through a
 * bank check and confirmation dialogs while the store is hidden; other items go straight to the
 * IAP service in the Purchasing state. Purchase result events are subscribed for each purchase and
 * removed by whichever result handler runs.
 */
using CoreFramework;
using CoreFramework.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Goth
{
    /// <summary>
    /// Callers must call Update every frame for the loading timeout to be checked, and Dispose to
    /// drop the back-button subscription made in the constructor.
    /// </summary>
    public sealed class StoreUIController
    {
        #region Types

        /// <summary>
        /// Declares which action moves the store from which state to which; any action and state
        /// pair not registered here has no transition.
        /// </summary>
        private sealed class StoreFSMDescriptor : FSMDescriptor
        {
            #region Types

            /// <summary>
            /// Loading covers the wait for billing setup, Refreshing rebuilds the item list and
            /// passes straight on to Revealed, and Purchasing covers a real-money purchase in
            /// progress.
            /// </summary>
            public enum State
            {
                Hidden,
                Loading,
                Refreshing,
                Revealed,
                Purchasing
            }

            public enum Action
            {
                Show,
                Hide,
                Refresh,
                Purchase
            }

            #endregion

            #region Construction

            public StoreFSMDescriptor() : base()
            {
                // Show either opens a hidden store into Loading or finishes a Refreshing or
                // Purchasing state into Revealed.
                AddTransitionInfo(Action.Show, State.Hidden, State.Loading);
                AddTransitionInfo(Action.Show, State.Refreshing, State.Revealed);
                AddTransitionInfo(Action.Show, State.Purchasing, State.Revealed);

                // Hide is registered from Loading, Revealed and Purchasing but not from Refreshing
                // or Hidden.
                AddTransitionInfo(Action.Hide, State.Loading, State.Hidden);
                AddTransitionInfo(Action.Hide, State.Revealed, State.Hidden);
                AddTransitionInfo(Action.Hide, State.Purchasing, State.Hidden);

                // Purchase is possible only from Revealed, and Refresh has no transition from
                // Hidden or Revealed.
                AddTransitionInfo(Action.Purchase, State.Revealed, State.Purchasing);
                AddTransitionInfo(Action.Refresh, State.Loading, State.Refreshing);
                AddTransitionInfo(Action.Refresh, State.Purchasing, State.Refreshing);
            }

            #endregion
        };

        #endregion

        #region Fields

        /// <summary>
        /// Raised by ShowStore after billing setup starts and by HideStore; the Hide actions run by
        /// the purchase result handlers do not raise OnStoreClosed.
        /// </summary>
        public static System.Action OnStoreOpened;
        public static System.Action OnStoreClosed;

        private FSM<StoreFSMDescriptor> m_fsm;

        private StoreUIView m_view;

        /// <summary>
        /// Full catalogue, read once in the constructor; StartRefreshState copies the items it
        /// keeps into a new list, and this list is not modified here.
        /// </summary>
        private List<IAPData> m_iapData;
        /// <summary>
        /// Category the view opens on when revealed; set by ShowStore, OnCategoryChanged and, for
        /// real-money purchases, TriggerPurchaseIAP.
        /// </summary>
        private IAPType m_targetCategory;
        /// <summary>
        /// Used by the parameterless ShowStore, which falls back to Premium while this equals None.
        /// </summary>
        private IAPType m_lastOpenedCategory;

        private IAPService m_iapService;
        private IapHandlerService m_iapHandlerService;
        private BankService m_bankService;
        private FirstEncounterService m_encounterService;
        private GothDialogService m_dialogService;
        private AudioService m_audioService;
        private BackButtonService m_backButtonService;
        private NotificationService m_notificationService;
        private AdsService m_adsService;
        
        /// <summary>
        /// Item awaiting confirmation of a Premium-currency purchase; read by OnPurchaseConfirmed
        /// after the store has been hidden.
        /// </summary>
        private IAPData m_activeIAPData;

        private const long k_loadingTimeOutPeriod = 15;        // 15 secs
        /// <summary>
        /// Deadline measured in real time since startup, so a zero time scale does not stall the
        /// loading timeout.
        /// </summary>
        private float m_loadingExpireyTime;

        /// <summary>
        /// Result of the latest billing setup or timeout; it is reset when the store opens and
        /// passed to the view on each refresh.
        /// </summary>
        private bool m_billingInitialised;

        #endregion

        #region Construction

        /// <summary>
        /// Caches services and the catalogue, subscribes to the back button and binds each state's
        /// entry callback; only Loading gets a per-frame callback, which checks the timeout.
        /// </summary>
        public StoreUIController(StoreUIView view)
        {
            m_view = view;
            m_iapService = GlobalDirector.Service<IAPService>();
            m_iapHandlerService = GlobalDirector.Service<IapHandlerService>();
            m_bankService = GlobalDirector.Service<BankService>();
            m_encounterService = GlobalDirector.Service<FirstEncounterService>();
            m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
            m_audioService = GlobalDirector.Service<AudioService>();
            m_backButtonService = GlobalDirector.Service<BackButtonService>();
            m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;
            m_adsService = GlobalDirector.Service<AdsService>();
            m_notificationService = GlobalDirector.Service<NotificationService>();

            IAPDataLoader loader = GlobalDirector.Service<MetadataService>().GetLoader<IAPData>() as IAPDataLoader;
            m_iapData = loader.GetAllItems();

            m_fsm = new FSM<StoreFSMDescriptor>();

            m_fsm.AddStateBinding(StoreFSMDescriptor.State.Hidden, StartHiddenState);
            m_fsm.AddStateBinding(StoreFSMDescriptor.State.Loading, StartLoadingState, UpdateLoadingState);
            m_fsm.AddStateBinding(StoreFSMDescriptor.State.Revealed, StartRevealedState);
            m_fsm.AddStateBinding(StoreFSMDescriptor.State.Purchasing, StartPurchasingState);
            m_fsm.AddStateBinding(StoreFSMDescriptor.State.Refreshing, StartRefreshState);

            // Starting in Hidden lets the first ShowStore call pass its Hidden check.
            m_fsm.Start(StoreFSMDescriptor.State.Hidden);
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// Scaled game time (Time.time) of the last HideStore call; Hide actions run directly by
        /// the purchase handlers leave it unchanged.
        /// </summary>
        public float m_timeStoreHidden { get; private set; }

        #endregion

        #region Public methods

        public void Dispose()
        {
            if (m_backButtonService != null)
            {
                m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
            }
        }

        /// <summary>
        /// Reads the catalogue again and gives the view the unfiltered count, the same figure
        /// NumRequiredUIElements returns, although each refresh passes only the filtered subset.
        /// </summary>
        public void Initialise()
        {
            IAPDataLoader loader = GlobalDirector.Service<MetadataService>().GetLoader<IAPData>() as IAPDataLoader;
            List<IAPData> iapData = loader.GetAllItems();

            m_view.Initialise(this, iapData.Count);

            var debug = m_view.FindComponent<StoreDebugController>();
            debug.Initialise();
        }

        /// <summary>
        /// The view is activated on entering Loading and deactivated only in Hidden, so this is
        /// also true while loading, refreshing and purchasing.
        /// </summary>
        public bool IsStoreOpen()
        {
            return m_view.gameObject.activeSelf;
        }

        public void ShowStore()
        {
            ShowStore(m_lastOpenedCategory != IAPType.None ? m_lastOpenedCategory : IAPType.Premium, LastCategoryMode.Override);
        }

        /// <summary>
        /// Does nothing, not even the sound, unless the store is Hidden.
        /// </summary>
        public void ShowStore(IAPType targetCategory, LastCategoryMode lastCategoryMode = LastCategoryMode.Override)
        {
            if (m_fsm.IsInState(StoreFSMDescriptor.State.Hidden) == true)
            {
                m_audioService.Play2DSound("ButtonSelect_Positive");

                m_targetCategory = targetCategory;

                if (lastCategoryMode == LastCategoryMode.Override)
                {
                    m_lastOpenedCategory = targetCategory;
                }

                // Show runs before the billing subscription so the machine is already in Loading
                // when OnBillingInit runs Refresh, even if InitialiseBilling reports back at once;
                // Refresh has no transition from Hidden.
                m_fsm.ExecuteAction(StoreFSMDescriptor.Action.Show);

                m_billingInitialised = false;
                m_iapService.OnBillingInitialised += OnBillingInit;
                m_iapService.InitialiseBilling();

                OnStoreOpened.SafeInvoke();
            }
        }

        /// <summary>
        /// Runs the Hide action in any state, although Hidden and Refreshing have no Hide
        /// transition; the analytics shop parameters are set to the text NULL.
        /// </summary>
        public void HideStore()
        {
            var analyticsService = GlobalDirector.Service<AnalyticsService>();
            analyticsService.LogParameter("shopID", "NULL");
            analyticsService.LogParameter("shopName", "NULL");
            analyticsService.LogParameter("shopType", "NULL");

            m_audioService.Play2DSound("ButtonSelect_Negative");
            m_timeStoreHidden = Time.time;
            m_fsm.ExecuteAction(StoreFSMDescriptor.Action.Hide);

            OnStoreClosed.SafeInvoke();
        }

        /// <summary>
        /// Also overwrites the remembered category, so a later parameterless ShowStore reopens on
        /// this tab.
        /// </summary>
        public void OnCategoryChanged(IAPType targetCategory)
        {
            m_targetCategory = targetCategory;
            m_lastOpenedCategory = targetCategory;
        }

        /// <summary>
        /// The Loading timeout is checked only from here.
        /// </summary>
        public void Update()
        {
            if (m_fsm != null)
            {
                m_fsm.UpdateFSM();
            }
        }
        
        /// <summary>
        /// Counts the whole catalogue, not the items a refresh shows.
        /// </summary>
        public int NumRequiredUIElements()
        {
            return m_iapData.Count;
        }

        /// <summary>
        /// A positive m_premiumCost means the item is paid for in Premium currency from the
        /// player's bank; a cost of zero or -1 sends it to the IAP service instead. In the
        /// Premium-currency case the store is hidden whether or not the bank can cover the cost.
        /// </summary>
        public void TriggerPurchaseIAP(IAPData iapData)
        {
            if (iapData.m_premiumCost > 0)
            {
                BankAccount playerBank = m_bankService.GetAccount("DefaultPlayerBank");
                if (playerBank.CanAfford("Premium", iapData.m_premiumCost) == false)
                {
                    CannotAffordDialog dialog = m_dialogService.PushCannotAffordDialog();
                    dialog.OnConfirmPressed += OnCannotAffordConfirmed;
                }
                else
                {
                    m_activeIAPData = iapData;

                    PurchaseConfirmationDialog dialog = null;

                    //Arguably we should do this in the view builder, but to avoid an unnescesarry loop we can just do it here
                    if(iapData.m_iapType == IAPType.IAPCharacter)
                    {
                        // Bundles show the first character found, checked in Hank, Pedro, Wendy
                        // order, so a bundle holding Pedro and Wendy is shown as Pedro; with none
                        // of the three the generic type is kept after logging the error.
                        IAPType modifiedIAPType = IAPType.IAPCharacter;

                        if (iapData.m_contents.ContainsKey(IAPType.CharacterHank))
                        {
                            modifiedIAPType = IAPType.CharacterHank;
                        }
                        else if (iapData.m_contents.ContainsKey(IAPType.CharacterPedro))
                        {
                            modifiedIAPType = IAPType.CharacterPedro;
                        }
                        else if (iapData.m_contents.ContainsKey(IAPType.CharacterWendy))
                        {
                            modifiedIAPType = IAPType.CharacterWendy;
                        }
                        else
                        {
                            Debug.LogError("Unhandled character IAP type");
                        }
                        dialog = m_dialogService.PushPurchaseConfirmationDialog(modifiedIAPType, IAPType.Premium, iapData.m_premiumCost);
                    }
                    else
                    {
                        dialog = m_dialogService.PushPurchaseConfirmationDialog(iapData.m_iapType, IAPType.Premium, iapData.m_premiumCost);
                    }
                  
                    // Each handler removes both subscriptions, so a dialog's answer is handled
                    // once.
                    dialog.OnPurchaseCancelled += OnPurchaseCancelled;
                    dialog.OnPurchaseConfirmed += OnPurchaseConfirmed;
                }

                // Cancelling the confirmation, or confirming the cannot-afford dialog, reopens the
                // store.
                HideStore();
            }
            else
            {
                m_fsm.ExecuteAction(StoreFSMDescriptor.Action.Purchase);
                m_targetCategory = iapData.m_iapType;
                // These subscriptions last for this one purchase and are removed by whichever
                // result handler runs.
                m_iapHandlerService.OnPurchaseSuccessful += OnPurchaseSuccessful;
                m_iapHandlerService.OnPurchaseFailed += OnPurchaseFailed;
                m_iapService.PurchaseItem(iapData);
            }
        }

        #endregion

        #region Private methods

        private void StartHiddenState()
        {
            // Deactivating the view is what makes IsStoreOpen return false.
            m_view.gameObject.SetActive(false);
        }

        private void StartLoadingState()
        {
            // Loading is entered only from Hidden, so each opening restarts the 15-second
            // deadline.
            m_loadingExpireyTime = Time.realtimeSinceStartup + k_loadingTimeOutPeriod;

            m_view.gameObject.SetActive(true);
            m_view.SetLoadingState();
        }

        private void UpdateLoadingState()
        {
            // A timeout is reported as failed billing: the real callback is unsubscribed and
            // Refresh still runs, so the store opens with billing marked as not initialised.
            if (m_loadingExpireyTime < Time.realtimeSinceStartup)
            {
                OnBillingInit(false);
            }
        }

        private void StartRevealedState()
        {
            // Entered from Refreshing or Purchasing through the Show action.
            m_view.SetRevealedState(m_targetCategory);
        }

        /// <summary>
        /// Builds the list of items the player may see, sorts it, hands it to the view, then runs
        /// Show so the machine goes on from Refreshing to Revealed inside this entry callback.
        /// </summary>
        private void StartRefreshState()
        {
            // Set once any Pack has been added, so the list holds at most one Pack.
            bool addedIAP = false;

            List<IAPData> iapData = new List<IAPData>();
            for (int i = 0; i < m_iapData.Count; ++i)
            {
                IAPData iap = m_iapData[i];

                //Only add the starter pack to the store if its first encounter has not been encountered yet
                //and override the normal IAP with the starter pack
                if (iap.m_iapType == IAPType.Pack)
                {
                    bool isStarterPack = iap.m_id.Equals("IAPPackStarter");
                    // Example: with packs in load order A, IAPPackStarter, B and the starter
                    // unseen, A is added, the starter removes it and takes its place, and B is
                    // skipped; once the starter has been seen, only A is kept.
                    if (isStarterPack && !m_encounterService.IsEncountered("StarterPackIAP"))
                    {
                        iapData.RemoveAll( (IAPData match) => {
                            return match.m_iapType == IAPType.Pack;
                        });

                        addedIAP = true;
                        iapData.Add(iap);
                    }
                    else
                    {
                        // With no unseen starter pack, only the first other Pack in load order is shown.
                        if (!addedIAP && !isStarterPack)
                        {
                            addedIAP = true;
                            iapData.Add(iap);
                        }
                    }
                }
                else if(iap.m_iapType == IAPType.IAPCharacter)
                {
                    //Characters are handled a littler differently.
                    //We can only buy a character if we dont already have them
                    foreach (var kvp in iap.m_contents)
                    {
                        // The offer is added once if the bundle holds any character the player
                        // does not own.
                        var name = IAPData.IAPTypeToPlayer(kvp.Key).ToString();

                        // A zero balance under the character's name counts as not owned; if every
                        // character in the bundle is owned, the offer is left out.
                        if (m_bankService.GetAccount("DefaultPlayerBank").GetBalance(name) == 0)
                        {
                            iapData.Add(iap);
                            break;
                        }
                    }
                }
                else if (iap.m_iapType == IAPType.NoAds)
                {
                    if(m_adsService.AreAdsEnabled())
                    {
                        iapData.Add(iap);
                    }
                }
                else
                {
                    iapData.Add(iap);
                }
            }
                        
            //now sort our available iapData by category and then cost
            iapData.Sort((IAPData x, IAPData y) => {
                if (x.m_iapType < y.m_iapType) return -1;
                if (x.m_iapType > y.m_iapType) return 1;
                
                // Example: x priced -1 holding 500 Premium and y priced 200 holding 100 Premium
                // compare by contents, 500 against 100, so x goes after y; if either lacks Premium
                // contents they compare equal.
                if (x.m_premiumCost == -1 || y.m_premiumCost == -1)
                {
                    //sometimes the cost is -1 if it is a special bonus item so revert to sorting by contents amount
                    if (x.m_contents.ContainsKey(IAPType.Premium) && y.m_contents.ContainsKey(IAPType.Premium))
                    {
                        int xValue = x.m_contents[IAPType.Premium];
                        int yValue = y.m_contents[IAPType.Premium];
                        if (xValue < yValue) return -1;
                        if (xValue > yValue) return 1;
                    }

                    return 0;
                }

                if (x.m_premiumCost < y.m_premiumCost) return -1;
                if (x.m_premiumCost > y.m_premiumCost) return 1;
                return 0;
            });

            // The flag tells the view whether billing setup succeeded, as opposed to failing or
            // timing out.
            m_view.Refresh(iapData, m_billingInitialised);

            m_fsm.ExecuteAction(StoreFSMDescriptor.Action.Show);
        }

        private void StartPurchasingState()
        {
            m_view.SetPurchasingState();
        }

        /// <summary>
        /// Turns the bundle's Grind, Premium and Energy contents into reward ceremonies that play
        /// when the success dialog closes; other content types get no ceremony here. The same
        /// callback is given for both dialog callbacks and is null when there are no such rewards.
        /// </summary>
        private void OnPurchaseSuccessful(IAPData iapData, string id)
        {
            m_iapHandlerService.OnPurchaseSuccessful -= OnPurchaseSuccessful;
            m_iapHandlerService.OnPurchaseFailed -= OnPurchaseFailed;

            GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
                  
            LocalisationService localisationManager = GlobalDirector.Service<LocalisationService>();
                   
            System.Action OnRewardsDismiss = null;

            List<KeyValuePair<LootBoxData.LootBoxItem, int>> rewards = new List<KeyValuePair<LootBoxData.LootBoxItem, int>>();
            foreach (var kvp in iapData.m_contents)
            {
                switch (kvp.Key)
                {
                    case IAPType.Grind:
                        rewards.Add(new KeyValuePair<LootBoxData.LootBoxItem, int>(LootBoxData.LootBoxItem.Grind, kvp.Value));
                        break;
                    case IAPType.Premium:
                        rewards.Add(new KeyValuePair<LootBoxData.LootBoxItem, int>(LootBoxData.LootBoxItem.Premium, kvp.Value));
                        break;
                    case IAPType.Energy:
                        rewards.Add(new KeyValuePair<LootBoxData.LootBoxItem, int>(LootBoxData.LootBoxItem.Energy, kvp.Value));
                        break;
                }
            }

            if (rewards.Count > 0)
            {
                OnRewardsDismiss = () => 
                {
                    RewardsService rewardService = GlobalDirector.Service<RewardsService>();
                    for (int i = 0; i < rewards.Count; ++i)
                    {
                        rewardService.PlayRewardCeremony(rewards[i].Key, rewards[i].Value, m_view.RewardSpawnPos);
                    }
                };
            }

            string title = localisationManager.GetLocalisedText("Store", "StoreSuccessDialogTitle");
            string body = localisationManager.GetLocalisedText("Store", "StoreSuccessDialogBody");

            dialogService.PushSingleButtonDialog(title, body, OnRewardsDismiss, OnRewardsDismiss);

            // After a Premium-currency purchase the store is already Hidden; after a real-money
            // purchase this leaves Purchasing without raising OnStoreClosed.
            if(m_fsm.IsInState(StoreFSMDescriptor.State.Hidden) == false) {
                m_fsm.ExecuteAction(StoreFSMDescriptor.Action.Hide);
            }
        }

        /// <summary>
        /// Follows the success path without rewards; the store closes instead of returning to the
        /// list.
        /// </summary>
        private void OnPurchaseFailed()
        {
            m_iapHandlerService.OnPurchaseSuccessful -= OnPurchaseSuccessful;
            m_iapHandlerService.OnPurchaseFailed -= OnPurchaseFailed;

            GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
            LocalisationService localisationManager = GlobalDirector.Service<LocalisationService>();

            string title = localisationManager.GetLocalisedText("Store", "StoreFailedDialogTitle");
            string body = localisationManager.GetLocalisedText("Store", "StoreFailedDialogBody");

            dialogService.PushSingleButtonDialog(title, body);

            if (m_fsm.IsInState(StoreFSMDescriptor.State.Hidden) == false)
            {
                m_fsm.ExecuteAction(StoreFSMDescriptor.Action.Hide);
            }
        }

        /// <summary>
        /// Reopens on the remembered category, since TriggerPurchaseIAP hid the store before the
        /// dialog was answered.
        /// </summary>
        private void OnPurchaseCancelled(PurchaseConfirmationDialog dialog)
        {
            dialog.OnPurchaseCancelled -= OnPurchaseCancelled;
            dialog.OnPurchaseConfirmed -= OnPurchaseConfirmed;

            dialog.TriggerDismiss();

            ShowStore();
        }

        /// <summary>
        /// The store is already hidden here, so this purchase runs outside the Purchasing state;
        /// m_activeIAPData must still hold the item chosen in TriggerPurchaseIAP.
        /// </summary>
        private void OnPurchaseConfirmed(PurchaseConfirmationDialog dialog)
        {
            dialog.OnPurchaseCancelled -= OnPurchaseCancelled;
            dialog.OnPurchaseConfirmed -= OnPurchaseConfirmed;

            dialog.TriggerDismiss();

            m_iapHandlerService.OnPurchaseSuccessful += OnPurchaseSuccessful;
            m_iapHandlerService.OnPurchaseFailed += OnPurchaseFailed;       

            m_iapService.PurchaseItem(m_activeIAPData);
        }

        /// <summary>
        /// Logs entry into the main store and reopens it on the Premium tab, which also becomes the
        /// remembered category.
        /// </summary>
        private void OnCannotAffordConfirmed(CannotAffordDialog dialog)
        {
            dialog.OnConfirmPressed -= OnCannotAffordConfirmed;
            dialog.TriggerDismiss();

            var analyticsService = GlobalDirector.Service<AnalyticsService>();
            analyticsService.LogParameter("shopID", "storeMain");
            analyticsService.LogParameter("shopName", "storeMain");
            analyticsService.LogParameter("shopType", "mainStore");
            analyticsService.LogEvent("shopEntered", null, false);

            ShowStore(IAPType.Premium, LastCategoryMode.Override);
        }

        /// <summary>
        /// Ignored outside Revealed, so the back button cannot interrupt loading, refreshing or a
        /// purchase in progress.
        /// </summary>
        private void OnBackButtonPressed()
        {
            if(m_fsm.IsInState(StoreFSMDescriptor.State.Revealed))
            {
                HideStore();
            }
        }
       
        /// <summary>
        /// Reached from the IAP service or from the loading timeout; unsubscribing first and
        /// leaving Loading through Refresh let only the first of the two go through.
        /// </summary>
        private void OnBillingInit(bool success)
        {
            Debug.LogWarningFormat("OnBillingInit state: {0}", m_iapService.GetState().ToString());
            m_iapService.OnBillingInitialised -= OnBillingInit;
            m_billingInitialised = success;

            m_fsm.ExecuteAction(StoreFSMDescriptor.Action.Refresh);
        }

        #endregion
    }
}
