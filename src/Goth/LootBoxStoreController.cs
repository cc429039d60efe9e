/*
 * Drives a loot box store panel through a small state machine. The constructor caches services and
 * the player's bank account, then starts in Initialising, which creates the view once, wires its
 * three button events, hides it and drops to Idle. ShowStore and HideStore issue Show and Hide
 * actions, and each of those states updates the view and returns at once to Idle, so Idle is the
 * only state that lasts between frames. While idle, the timed box's readiness is polled only while
 * it was last seen regenerating. Button events either spend bank currency or play a rewarded ad to
 * grant boxes, and on failure show a dialog or the purchase store.
 */
using UnityEngine;

using CoreFramework;
using CoreFramework.Json;

namespace Goth
{
    public sealed class LootBoxStoreController : Entity
    {
        /// <summary>
        /// Every service and the "DefaultPlayerBank" account are looked up once here and cached, so
        /// both purchase handlers share the same account object.
        /// </summary>
        public LootBoxStoreController(LocalDirector localDirector, LevelSelectUIView levelSelectUIView) : base(localDirector)
        {
            m_levelSelectUIView = levelSelectUIView;
            m_lootBoxService    = GlobalDirector.Service<LootBoxService>();
            m_adService         = GlobalDirector.Service<AdsService>();
            m_encounterService  = GlobalDirector.Service<FirstEncounterService>();
            m_rateService       = GlobalDirector.Service<RateService>();
            // The as cast leaves m_audioService null when the registered AudioService is not a
            // GothAudioService.
            m_audioService      = GlobalDirector.Service<AudioService>() as GothAudioService;
            m_bankAccount       = GlobalDirector.Service<BankService>().GetAccount("DefaultPlayerBank");
            m_analyticsService  = GlobalDirector.Service<AnalyticsService>();
            m_localisationService  = GlobalDirector.Service<LocalisationService>();

            // Initialising, Showing and Hiding bind only a start callback, and each of those ends
            // by executing Idle, so they are transient; Idle binds only an update callback.
            m_fsm = new FSM<LootBoxStoreControllerFSMDescriptor>();
            m_fsm.AddStateBinding(LootBoxStoreControllerFSMDescriptor.State.Initialising, StartInitialisingState, null, null);
            m_fsm.AddStateBinding(LootBoxStoreControllerFSMDescriptor.State.Showing, StartShowingState, null, null);
            m_fsm.AddStateBinding(LootBoxStoreControllerFSMDescriptor.State.Hiding, StartHidingState, null, null);
            m_fsm.AddStateBinding(LootBoxStoreControllerFSMDescriptor.State.Idle, null, UpdateIdleState, null);
            m_fsm.Start(LootBoxStoreControllerFSMDescriptor.State.Initialising);
        }

        // Consts
        public const string k_storePrefabPath   = "Prefabs/UI/LootBox/LootBoxStoreUI";

        // Entity
        public override void EntityUpdate()
        {
            // Each entity update advances the FSM, which in Idle polls the timed box.
            m_fsm.UpdateFSM();
        }

        public override void OnEntityDispose()
        {
            // m_view is assigned only in StartInitialisingState, so it can be null here. The
            // handlers are detached before the view object is destroyed.
            if (m_view != null)
            {
                m_view.OnWatchAd           -= OnWatchAd;
                m_view.OnOpenKeyBox        -= OnOpenKeyBox;
                m_view.OnOpenPremiumBox    -= OnOpenPremiumBox;

                GameObject.Destroy(m_view.gameObject);
                m_view = null;
            }
        }

        public void ShowStore()
        {
            m_fsm.ExecuteAction(LootBoxStoreControllerFSMDescriptor.Action.Show);
        }

        public void HideStore()
        {
            m_audioService.Play2DSound("UIPanelClose", 0);
            m_fsm.ExecuteAction(LootBoxStoreControllerFSMDescriptor.Action.Hide);
        }

        private sealed class LootBoxStoreControllerFSMDescriptor : FSMDescriptor
        {
            public enum Action
            {
                Idle, 
                Show, 
                Hide
            }

            public enum State
            {
                Initialising, 
                Idle, 
                Showing, 
                Hiding
            }

            /// <summary>
            /// Idle is reachable from every other state. Show is accepted from Idle or Hiding, and
            /// Hide from Idle or Showing. No action leads back into Initialising.
            /// </summary>
            public LootBoxStoreControllerFSMDescriptor()
            {
                AddTransitionInfo(Action.Idle, State.Initialising,  State.Idle);
                AddTransitionInfo(Action.Idle, State.Showing,       State.Idle);
                AddTransitionInfo(Action.Idle, State.Hiding,        State.Idle);
                AddTransitionInfo(Action.Show, State.Idle,          State.Showing);
                AddTransitionInfo(Action.Show, State.Hiding,        State.Showing);
                AddTransitionInfo(Action.Hide, State.Idle,          State.Hiding);
                AddTransitionInfo(Action.Hide, State.Showing,       State.Hiding);
            }
        }

        // FSM
        private void StartInitialisingState()
        {
            // The null check keeps the view from being created and subscribed a second time, which
            // would add duplicate handlers.
            if (m_view == null)
            {
                m_view = CreateStoreView();
                m_view.Initialise(this, m_levelSelectUIView);

                m_view.OnWatchAd           += OnWatchAd;
                m_view.OnOpenKeyBox        += OnOpenKeyBox;
                m_view.OnOpenPremiumBox    += OnOpenPremiumBox;
            }
            
            // The store starts hidden until ShowStore is called.
            m_view.ShowStore(false);

            m_fsm.ExecuteAction(LootBoxStoreControllerFSMDescriptor.Action.Idle);
        }

        private void StartShowingState()
        {
            // m_regenerating is the inverse of the timed box's readiness. It decides how the view
            // is refreshed and whether UpdateIdleState polls.
            m_regenerating = !m_lootBoxService.IsTimeBoxReady();

            m_view.Refresh(m_regenerating);
            m_view.ShowStore(true);
            
            m_fsm.ExecuteAction(LootBoxStoreControllerFSMDescriptor.Action.Idle);
        }        

        private void StartHidingState()
        {
            m_view.ShowStore(false);
            // Hiding also returns the level select view to its zone levels state.
            m_levelSelectUIView.SetViewingZoneLevelsState();

            m_fsm.ExecuteAction(LootBoxStoreControllerFSMDescriptor.Action.Idle);
        }

        private void UpdateIdleState()
        {
            // Polling runs only while regenerating. In that case m_regenerating is true, so the
            // inner test passes only when ready is true. For example, if ready is false, then true
            // != true and nothing happens. If ready is true, then true != false, so the flag
            // becomes false and the view refreshes once. Polling then stops until Showing or
            // OpenTimedBox sets the flag again.
            if (m_regenerating)
            {
                var ready = m_lootBoxService.IsTimeBoxReady();

                if (m_regenerating != !ready)
                {
                    m_regenerating = !ready;
                    m_view.Refresh(m_regenerating);
                }
            }
        }

        // Private
        private LootBoxStoreView CreateStoreView()
        {
            // The LootBoxStoreView component is read from the root object of the instantiated
            // prefab.
            var viewGO = ResourceUtils.LoadAndInstantiateGameObject(k_storePrefabPath);
            var view = viewGO.GetComponent<LootBoxStoreView>();

            return view;
        }

        private void OnWatchAd()
        {
            // With no network, the failure dialog is shown, and neither the analytics nor ad
            // readiness are touched.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                string title = m_localisationService.GetLocalisedText("Store", "StoreFailedDialogTitle");
                string body = m_localisationService.GetLocalisedText("Store", "LootboxFailedDialogBody");

                GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
                dialogService.PushSingleButtonDialog(title, body, null, null);
            }
            else
            {
                // The parameters are logged before the uiInteraction event, whose own dictionary
                // carries only rvImpression = 1. UILocation formats to "lootBox_watchAd".
                m_analyticsService.LogParameter("rvType", "rvLootbox");
                m_analyticsService.LogParameter("rvOrigin", "lootBox");

                var param = new JsonDictionary
                {
                    { "rvImpression", 1 }
                };
                m_analyticsService.LogParameter("UIAction", "click");
                var UIName = "watchAd";
                m_analyticsService.LogParameter("UIName", UIName);
                var UILocation = string.Format("{0}_{1}", "lootBox", UIName);
                m_analyticsService.LogParameter("UILocation", UILocation);
                m_analyticsService.LogParameter("UIType", "button");
                m_analyticsService.LogEvent("uiInteraction", param, false);
                
                // The click analytics above are logged whether or not an ad is ready. Only a ready
                // ad leads to OnAdComplete.
                if (m_adService.AreAdsReady())
                {
                    m_adService.ShowRewardedAd(AdsService.AdType.LootBox, OnAdComplete);
                }
                else
                {
                    string title = m_localisationService.GetLocalisedText("Store", "StoreFailedDialogTitle");
                    string body = m_localisationService.GetLocalisedText("Store", "LootboxFailedDialogBody");

                    GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
                    dialogService.PushSingleButtonDialog(title, body, null, null);
                }
            }
        }

        private void OpenTimedBox()
        {
            // A box is granted only when not regenerating, so an ad that completes while the timer
            // runs yields nothing. Readiness is read again after the reward, so the view and Idle
            // polling follow whatever state RewardTimedLootBox left.
            if (!m_regenerating)
            {
                m_lootBoxService.RewardTimedLootBox();
                m_regenerating = !m_lootBoxService.IsTimeBoxReady();

                m_view.Refresh(m_regenerating);
                // The satisfaction bonus is added only when the encounter count reads exactly 1
                // after marking, so later openings add nothing.
                m_encounterService.SetEncountered("AdLootBox", true);
                if (m_encounterService.GetNumberOfTimesEcountered("AdLootBox") == 1)
                {
                    m_rateService.AddLargeSatisfaction();
                }
            }
        }

        private void OnOpenKeyBox()
        {
            // Affordability is checked first. Then the box is granted and m_keyCost keys are
            // withdrawn, in that order.
            if (m_bankAccount.CanAfford("LootBoxKey", m_lootBoxService.m_keyCost))
            {
                m_lootBoxService.RewardKeyLootBox();
                m_bankAccount.Withdraw("LootBoxKey", m_lootBoxService.m_keyCost);
                m_encounterService.SetEncountered("KeyLootBox", true);

                if (m_encounterService.GetNumberOfTimesEcountered("KeyLootBox") == 1)
                {
                    m_rateService.AddLargeSatisfaction();
                }
            }
            else
            {
                // This branch looks up LocalisationService again instead of using
                // m_localisationService, and it reads from the "Game" table rather than "Store".
                var localisationService = GlobalDirector.Service<LocalisationService>();

                string title = localisationService.GetLocalisedText("Game", "OutOfKeysTitle");
                string body = localisationService.GetLocalisedText("Game", "OutOfKeysBody");

                GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
                dialogService.PushSingleButtonDialog(title, body, null, null);
            }
        }

        private void OnOpenPremiumBox()
        {
            // This follows the key box pattern with the "Premium" currency and m_premiumCost, and
            // it also plays a currency sound.
            if (m_bankAccount.CanAfford("Premium", m_lootBoxService.m_premiumCost))
            {
                m_lootBoxService.RewardPremiumLootBox();
                m_bankAccount.Withdraw("Premium", m_lootBoxService.m_premiumCost);
                m_audioService.Play2DSound("PremiumCurrency", 0);

                m_encounterService.SetEncountered("PremiumLootBox", true);
                if (m_encounterService.GetNumberOfTimesEcountered("PremiumLootBox") == 1)
                {
                    m_rateService.AddLargeSatisfaction();
                }
            }
            else
            {
                // When the player cannot afford the box, "outOfGems" is logged as the button
                // source and the purchase store opens on the Premium category.
                m_analyticsService.LogParameter("buttonSource", "outOfGems");

                var iapService = GlobalDirector.Service<IAPService>();
                iapService.ShowStore(IAPType.Premium);
            }
        }

        /// <summary>
        /// This is the callback given to ShowRewardedAd. On success it tries to open the timed box;
        /// on failure it shows the same dialog as the offline case.
        /// </summary>
        private void OnAdComplete(bool success)
        {
            if (success)
            {
                OpenTimedBox();
            }
            else
            {
                string title = m_localisationService.GetLocalisedText("Store", "StoreFailedDialogTitle");
                string body = m_localisationService.GetLocalisedText("Store", "LootboxFailedDialogBody");

                GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
                dialogService.PushSingleButtonDialog(title, body, null, null);
            }
        }

        // Private
        private FSM<LootBoxStoreControllerFSMDescriptor> m_fsm;
        /// <summary>
        /// True while the timed box is not ready. It starts false and is set in StartShowingState,
        /// UpdateIdleState and OpenTimedBox.
        /// </summary>
        private bool m_regenerating = false;
        
        private AdsService m_adService;
        private FirstEncounterService m_encounterService;
        private LootBoxService m_lootBoxService;
        private LootBoxStoreView m_view;
        private LevelSelectUIView m_levelSelectUIView;
        private RateService m_rateService;
        private GothAudioService m_audioService;
        private BankAccount m_bankAccount;
        private AnalyticsService m_analyticsService;
        private LocalisationService m_localisationService;
    }
}
