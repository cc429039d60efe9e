/*
 * Drives the hotel level-select screen through a finite-state machine: zone select, a zone's level
 * doors, overlays (character select, level card, loot box store) and three ceremonies. The
 * constructor fetches services, subscribes to back-button, audio, dialog, store and level-card
 * events, and binds an enter handler (and sometimes an exit handler) to each state. Initialise
 * must then supply the view and character controllers, and Start picks the target zone and level,
 * detects a pending ceremony and starts the machine in the levels view. UI callbacks call the
 * public trigger methods, which run FSM actions directly or through TransitionRoutine behind a
 * transition screen and optional interstitial. m_targetZone, m_targetLevel, m_transitioning and
 * the ceremony flags are shared by all of these paths, and OnEntityDispose undoes the
 * subscriptions made in the constructor and Initialise.
 */
using CoreFramework;
using CoreFramework.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using TabTale;
using TabTale.Plugins.PSDK;
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Holds the FSM and the targeting state for the map. The state handlers use m_levelSelectView,
    /// m_characterControllers, the transition view and the zone unlock dialog, which are only set
    /// in Initialise, so Initialise has to run before Start or any other method that starts the
    /// machine.
    /// </summary>
    public sealed class LevelSelectController : Entity
    {
        /// <summary>
        /// Registers the only allowed action/from/to triples. What ExecuteAction does for a pair
        /// that is not listed is decided by FSM itself, not by this descriptor.
        /// </summary>
        private sealed class LevelSelectFSMDescriptor : FSMDescriptor
        {
            /// <summary>
            /// Back is the only action whose target depends on its source: from ViewingZoneLevels
            /// it goes to ZoneSelect, and from each overlay or the zone intro it returns to
            /// ViewingZoneLevels.
            /// </summary>
            public enum Action
            {
                ViewZoneLevels,
                Back,
                ViewCharacterSelect,
                ViewLevelInfo,
                ViewLootBoxStore,
                ZoneCompleteCeremonyIntro,
                ZoneCompleteCeremonyOutro,
                LevelCompleteCeremony
            }

            /// <summary>
            /// ViewingZoneLevels is the hub state. Every overlay returns to it, and both ceremony
            /// paths end in it. ZoneCompleteCeremonyOutro has no incoming transition, so the
            /// machine can only be started directly in it.
            /// </summary>
            public enum State
            {
                ZoneSelect,
                ViewingZoneLevels,
                ViewingCharacterSelect,
                ViewingLevelInfo,
                ViewingLootBoxStore,
                ZoneCompleteCeremonyIntro,
                ZoneCompleteCeremonyOutro,
                LevelCompleteCeremony
            }

            public LevelSelectFSMDescriptor()
            {
                // Zone select, the end of the zone outro and the end of the level ceremony all
                // land on the levels view through the same action.
                AddTransitionInfo<Action, State>(Action.ViewZoneLevels, State.ZoneSelect, State.ViewingZoneLevels);
                AddTransitionInfo<Action, State>(Action.ViewZoneLevels, State.ZoneCompleteCeremonyOutro, State.ViewingZoneLevels);
                AddTransitionInfo<Action, State>(Action.ViewZoneLevels, State.LevelCompleteCeremony, State.ViewingZoneLevels);
                // Character select, level card, loot box store and the level ceremony can only be
                // opened from the levels view. The zone intro can also be entered from zone
                // select.
                AddTransitionInfo<Action, State>(Action.ViewCharacterSelect, State.ViewingZoneLevels, State.ViewingCharacterSelect);
                AddTransitionInfo<Action, State>(Action.ViewLevelInfo, State.ViewingZoneLevels, State.ViewingLevelInfo);
                AddTransitionInfo<Action, State>(Action.ViewLootBoxStore, State.ViewingZoneLevels, State.ViewingLootBoxStore);
                AddTransitionInfo<Action, State>(Action.ZoneCompleteCeremonyIntro, State.ViewingZoneLevels, State.ZoneCompleteCeremonyIntro);
                AddTransitionInfo<Action, State>(Action.ZoneCompleteCeremonyIntro, State.ZoneSelect, State.ZoneCompleteCeremonyIntro);
                AddTransitionInfo<Action, State>(Action.LevelCompleteCeremony, State.ViewingZoneLevels, State.LevelCompleteCeremony);
                // The two ceremony states without a Back entry here (outro and level complete) can
                // only be left through ViewZoneLevels, which their coroutines execute when they
                // finish.
                AddTransitionInfo<Action, State>(Action.Back, State.ViewingZoneLevels, State.ZoneSelect);
                AddTransitionInfo<Action, State>(Action.Back, State.ViewingCharacterSelect, State.ViewingZoneLevels);
                AddTransitionInfo<Action, State>(Action.Back, State.ViewingLevelInfo, State.ViewingZoneLevels);
                AddTransitionInfo<Action, State>(Action.Back, State.ViewingLootBoxStore, State.ViewingZoneLevels);
                AddTransitionInfo<Action, State>(Action.Back, State.ZoneCompleteCeremonyIntro, State.ViewingZoneLevels);
            }
        }

        /// <summary>
        /// Static event raised from Start with the last played level number, only when the
        /// level-complete ceremony is due to play.
        /// </summary>
        public static Action<int> OnLevelCompleted;

        /// <summary>
        /// Per-zone completion encounter key. For example, zone 2 gives "CompleteZone_2". The
        /// full-zone and wolf-pup checks read it, and TriggerPendingCeremonies and
        /// ZoneCompleteCeremonyStartCoroutine record it.
        /// </summary>
        public const string k_formatEndZoneEncounter = "CompleteZone_{0}";

        private const float k_transitionWaitDuration = 1.0f;
        /// <summary>
        /// Prefix for a zone name's localisation key. Zone 3 looks up "Zone3" in the "Game" table.
        /// </summary>
        private const string k_zoneMasterTextPrefix = "Zone";
        /// <summary>
        /// Name handed to DialogFactory in Initialise. The result is cast straight to
        /// ZoneUnlockDialog.
        /// </summary>
        private const string k_zoneUnlockDialogName = "ZoneUnlockedDialog";
        /// <summary>
        /// Joined with the number of the level after the one completed. Finishing level 7 gives
        /// "EncounterLevelUnlock_8", which StartLevelCompleteCeremony records and
        /// CheckLevelCompleteCeremonyTrigger checks, so each door's unlock ceremony plays once.
        /// </summary>
        private const string k_encounterLevelUnlock = "EncounterLevelUnlock_";
        private const string k_encounterZoneUnlocked = "EncounterZoneUnlock_";

        /// <summary>
        /// Created and bound in the constructor. It is started by Start,
        /// DebugStartWithZoneUnlockCeremonyIntro or StartWithZoneUnlockCeremonyOutro.
        /// </summary>
        private FSM<LevelSelectFSMDescriptor> m_fsm;

        /// <summary>
        /// Fetched once in the constructor from GlobalDirector. Dialog, energy, scene and audio
        /// services are cast with as to their game subclasses, so those fields hold null if the
        /// registered service is of another type.
        /// </summary>
        private BankService m_bankService;
        private FirstEncounterService m_encounterService;
        private GothDialogService m_dialogService;
        private GothSceneService m_sceneService;
        private LocationService m_locationService;
        private ProgressionService m_progressionService;
        private GothEnergyService m_energyService;
        private NotificationService m_notificationService;
        private TutorialService m_tutorialService;
        private RateService m_rateService;
        private GothAudioService m_audioService;
        private AdsService m_adsService;
        private AnalyticsService m_analyticsService;
        private BackButtonService m_backButtonService;
        private IAPService m_iapService;
        private LootBoxService m_lootBoxService;

        /// <summary>
        /// The UI and camera controllers come from the constructor. The view and character
        /// controllers come from Initialise.
        /// </summary>
        private LevelSelectUIController m_uiController;
        private LevelSelectCameraController m_cameraController;
        private LevelSelectView m_levelSelectView;
        /// <summary>
        /// Keyed by player type. The levels-view and outro enter handlers pick the entry for the
        /// currently selected player type.
        /// </summary>
        private Dictionary<PlayerType, LevelSelectCharacterController> m_characterControllers;
        /// <summary>
        /// Stays null until an enter handler finds a controller for the selected player type.
        /// StartZoneSelectState checks for null before hiding it.
        /// </summary>
        private LevelSelectCharacterController m_activeCharacterController;

        /// <summary>
        /// Created in Initialise with destroy-on-hide turned off, so TransitionRoutine can show and
        /// hide the same instance repeatedly. It is destroyed in OnEntityDispose.
        /// </summary>
        private GothTransitionView m_transitionView;
        /// <summary>
        /// Map music handle started in the constructor. It is muted on audio pause, unmuted on
        /// resume and stopped on dispose.
        /// </summary>
        private AudioAdapter m_musicTrack;
        /// <summary>
        /// One dialog instance shared by the intro and the outro. Each of them calls Refresh with
        /// its own texts before pushing it.
        /// </summary>
        private ZoneUnlockDialog m_zoneUnlockDialog;

        public Dictionary<PlayerType, LevelSelectCharacterController> LSCharacterControllers => m_characterControllers;

        /// <summary>
        /// The zone being shown or about to be shown. -1 means no next level exists, and
        /// StartZoneSelectState then skips the highlight. For zone 0,
        /// UpdateTargetLevelFromTargetZone just targets the first level, and the levels view skips
        /// the wolf-pup door highlight.
        /// </summary>
        private int m_targetZone;
        /// <summary>
        /// The level the camera centres on, the level card shows and play loads.
        /// TriggerSwitchToZone sets it to -1, and the levels-view enter handler then recomputes it
        /// from the zone.
        /// </summary>
        private int m_targetLevel;

        /// <summary>
        /// Blocks overlapping zone switches, hotel loads and level plays. It is set before the work
        /// starts and cleared by StartZoneSelectState or at the end of TransitionRoutine.
        /// </summary>
        private bool m_transitioning;
        /// <summary>
        /// Set only by the debug entry. It makes CheckFullZoneCompleteCeremonyTrigger execute the
        /// intro action at once, and TriggerExitZoneLocked clears it.
        /// </summary>
        private bool m_forceZoneCompleteCeremony;
        /// <summary>
        /// Read once by the levels-view enter handler, which then clears it, so only the first
        /// entry after leaving a level keeps the level chosen by Start.
        /// </summary>
        private bool m_enteringFromLevel;
        /// <summary>
        /// Start sets at most one of these three, in this priority order. TriggerPendingCeremonies
        /// runs the first one that is set and clears it, so each ceremony fires once per Start.
        /// </summary>
        private bool m_triggerFullZoneComplete;
        private bool m_triggerLevelComplete;
        private bool m_triggerWolfPupZoneComplete;
        /// <summary>
        /// Character the select screen opens for. OnDoorClicked resets it to None on every click
        /// and sets it only when the door needs a different character or the free-run prompt is
        /// used.
        /// </summary>
        private PlayerType m_currentRequiredCharacter;

        /// <summary>
        /// When true, picking a character replays the door click for m_targetLevel through
        /// OnSingleRunCharacterSelected.
        /// </summary>
        private bool m_shouldAutoPlayAfterCharacterSelection;

        /// <summary>
        /// Non-null while a delayed banner show is pending or has run. It stops a second show from
        /// being queued and lets HideBanners cancel the pending one.
        /// </summary>
        private IEnumerator m_showBannersCoroutine;

        public bool Transitioning { get => m_transitioning; }

        /// <summary>
        /// Every event and notification subscription made here is removed in OnEntityDispose, so
        /// any new subscription added here needs a matching removal there.
        /// </summary>
        public LevelSelectController(LocalDirector localDirector, LevelSelectUIController uiController,
            LevelSelectCameraController cameraController)
            : base(localDirector)
        {
            m_bankService = GlobalDirector.Service<BankService>();
            m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
            m_encounterService = GlobalDirector.Service<FirstEncounterService>();
            m_energyService = GlobalDirector.Service<EnergyService>() as GothEnergyService;
            m_encounterService = GlobalDirector.Service<FirstEncounterService>();
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();
            m_backButtonService = GlobalDirector.Service<BackButtonService>();
            m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;
            m_iapService = GlobalDirector.Service<IAPService>();

            m_cameraController = cameraController;
            m_locationService = GlobalDirector.Service<LocationService>();
            m_progressionService = GlobalDirector.Service<ProgressionService>();
            m_rateService = GlobalDirector.Service<RateService>();
            m_sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            m_audioService.OnAudioPaused += OnAudioPaused;
            m_audioService.OnAudioResume += OnAudioResumed;
            m_adsService = GlobalDirector.Service<AdsService>();
            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_tutorialService = GlobalDirector.Service<TutorialService>();
            m_lootBoxService = GlobalDirector.Service<LootBoxService>();

            // The map music starts as soon as the controller exists, before Initialise or Start
            // are called.
            m_musicTrack = m_audioService.Play2DSound("SagaMapMusic");

            m_uiController = uiController;
            // Re-enables the hotel button. It is removed again on dispose.
            m_notificationService.AddObserver(GothNotifications.k_tutorialEnableHotelButton, TriggerEnableHotelButton);


            // The third argument is null for every state. The three ceremony states bind only an
            // enter handler, so leaving them runs no exit code.
            m_fsm = new FSM<LevelSelectFSMDescriptor>();
            m_fsm.AddStateBinding<LevelSelectFSMDescriptor.State>(LevelSelectFSMDescriptor.State.ZoneSelect, StartZoneSelectState, null, ExitZoneSelectState);
            m_fsm.AddStateBinding<LevelSelectFSMDescriptor.State>(LevelSelectFSMDescriptor.State.ViewingZoneLevels, StartViewingZoneLevelsState, null, ExitViewingZoneLevelsState);
            m_fsm.AddStateBinding<LevelSelectFSMDescriptor.State>(LevelSelectFSMDescriptor.State.ViewingCharacterSelect, StartViewingCharacterSelectState, null, ExitViewingCharacterSelectState);
            m_fsm.AddStateBinding<LevelSelectFSMDescriptor.State>(LevelSelectFSMDescriptor.State.ViewingLevelInfo, StartViewingLevelInfoState, null, ExitViewingLevelInfoState);
            m_fsm.AddStateBinding<LevelSelectFSMDescriptor.State>(LevelSelectFSMDescriptor.State.ViewingLootBoxStore, StartViewingLootBoxStore, null, ExitViewingLootBoxStore);
            m_fsm.AddStateBinding<LevelSelectFSMDescriptor.State>(LevelSelectFSMDescriptor.State.ZoneCompleteCeremonyIntro, StartZoneCompleteCeremonyIntro);
            m_fsm.AddStateBinding<LevelSelectFSMDescriptor.State>(LevelSelectFSMDescriptor.State.ZoneCompleteCeremonyOutro, StartZoneCompleteCeremonyOutro);
            m_fsm.AddStateBinding<LevelSelectFSMDescriptor.State>(LevelSelectFSMDescriptor.State.LevelCompleteCeremony, StartLevelCompleteCeremony);

            // Banners are hidden whenever any dialog, the store or the level card opens. After a
            // matching close they reappear only if ShowBannersIfNoDialogsAreOpen finds nothing
            // else covering the map.
            m_dialogService.OnDialogOpened += HideBanners;
            m_dialogService.OnAllDialogsClosed += ShowBannersIfNoDialogsAreOpen;

            StoreUIController.OnStoreOpened += HideBanners;
            StoreUIController.OnStoreClosed += ShowBannersIfNoDialogsAreOpen;

            LevelInfoUIView.OnLevelInfoOpened += HideBanners;
            LevelInfoUIView.OnLevelInfoClosed += ShowBannersIfNoDialogsAreOpen;
        }

        /// <summary>
        /// Can be -1 after zone select is entered when no next level remains.
        /// </summary>
        public int GetTargetZone()
        {
            return m_targetZone;
        }

        /// <summary>
        /// Stores the view and character controllers, builds the reusable transition view and zone
        /// unlock dialog, and starts listening for scene changes to hide banners.
        /// </summary>
        public void Initialise(LevelSelectView levelSelectView,
            Dictionary<PlayerType, LevelSelectCharacterController> characterControllers)
        {
            m_levelSelectView = levelSelectView;
            m_characterControllers = characterControllers;

            m_uiController.SetLightMoodCamera(m_cameraController);

            var transitionFactory = GlobalDirector.Factory<TransitionFactory>();
            m_transitionView = transitionFactory.CreateTransitionView() as GothTransitionView;
            m_transitionView.SetDestroyOnHide(false);

            var dialogFactory = GlobalDirector.Factory<DialogFactory>();
            m_zoneUnlockDialog = (ZoneUnlockDialog)dialogFactory.CreateDialog(k_zoneUnlockDialogName);

            // Runs before any state starts, so the selected player type read later by the enter
            // handlers is the one left after this call.
            m_progressionService.SwitchBackPlayerType();

            m_notificationService.AddObserver(GothNotifications.k_sceneChanged, OnTutorialSceneChanged);
        }

        /// <summary>
        /// Ceremony checks run first. If any is pending, the last played level and its zone become
        /// the target. Otherwise the target comes from the last entered level: -1 starts at zone 1,
        /// level 1; returning from a level targets a level near the one left; arriving any other
        /// way targets the zone of the next level in global progression. Every path starts the
        /// machine in ViewingZoneLevels.
        /// </summary>
        public void Start(bool enteringFromLevel)
        {
            m_enteringFromLevel = enteringFromLevel;

            // A pending full-zone ceremony suppresses the other two checks, and a level ceremony
            // suppresses the wolf-pup check.
            m_triggerFullZoneComplete = CheckFullZoneCompleteCeremonyTrigger();
            if (!m_triggerFullZoneComplete)
            {
                m_triggerLevelComplete = CheckLevelCompleteCeremonyTrigger();

                if (m_triggerLevelComplete)
                {
                    OnLevelCompleted.SafeInvoke(m_progressionService.ProgressionData.m_lastPlayedLevel);
                }

                if (!m_triggerLevelComplete)
                {
                    m_triggerWolfPupZoneComplete = CheckWolfPupZoneCompleteCeremonyTrigger();
                }
            }

            if (m_triggerFullZoneComplete || m_triggerLevelComplete || m_triggerWolfPupZoneComplete)
            {
                // Ceremonies play from the levels view. Its enter handler calls
                // TriggerPendingCeremonies, which uses the flags set above.
                var targetLevel = m_progressionService.ProgressionData.m_lastPlayedLevel;
                m_targetZone = m_progressionService.LevelContentsTable.GetData(targetLevel).m_zoneNumber;
                m_targetLevel = targetLevel;

                m_fsm.Start(LevelSelectFSMDescriptor.State.ViewingZoneLevels);
            }
            else
            {
                var lastEnteredLevel = m_progressionService.ProgressionData.m_lastEnteredLevel;
                // -1 means no level was ever entered, so the first visit targets zone 1 and level
                // 1.
                if (lastEnteredLevel == -1)
                {
                    m_targetZone = m_targetLevel = 1;
                    m_fsm.Start(LevelSelectFSMDescriptor.State.ViewingZoneLevels);
                }
                else
                {
                    if (m_enteringFromLevel)
                    {
                        m_targetZone = m_progressionService.LevelContentsTable.GetData(lastEnteredLevel).m_zoneNumber;

                        var reentryLevel = lastEnteredLevel;
                        // The target only moves forward when the level just entered is also the
                        // last one played. A character level steps to the next number; other
                        // levels ask progression for the next one. Both are then capped at the
                        // zone's last level. For example, entering and finishing 15 with next 16
                        // and a zone end of 16 gives 16; a next of 17 is also capped to 16.
                        if (lastEnteredLevel == m_progressionService.ProgressionData.m_lastPlayedLevel)
                        {
                            if (m_progressionService.IsCharacterLevel(lastEnteredLevel))
                            {
                                reentryLevel = Mathf.Min(reentryLevel + 1, m_progressionService.GetLastLevelOfZone(m_targetZone));
                            }
                            else
                            {
                                reentryLevel = m_progressionService.GetNextLevelInProgressionFromLevel(lastEnteredLevel);
                            }

                            reentryLevel = Mathf.Min(reentryLevel, m_progressionService.GetLastLevelOfZone(m_targetZone));
                        }

                        // A -1 from progression survives both Min calls, since it is smaller than
                        // any level number, and falls back to the level just entered.
                        if (reentryLevel == -1)
                        {
                            m_targetLevel = lastEnteredLevel;
                        }
                        else
                        {
                            // A locked re-entry level is replaced by the level
                            // GetFirstMissingWolfPupLevel returns for the zone.
                            var isLevelUnlocked = m_progressionService.IsLevelUnlocked(reentryLevel);
                            if (isLevelUnlocked)
                            {
                                m_targetLevel = reentryLevel;
                            }
                            else
                            {
                                m_targetLevel = m_progressionService.GetFirstMissingWolfPupLevel(m_targetZone);
                            }
                        }
                    }
                    else
                    {
                        var nextLevelInGlobalProgression = m_progressionService.GetNextLevelInGlobalProgression();
                        if (nextLevelInGlobalProgression == -1)
                        {
                            // we have completed the game
                            m_targetZone = m_progressionService.LevelContentsTable.GetData(lastEnteredLevel).m_zoneNumber;
                        }
                        else
                        {
                            // If the next level lies in a zone that is still locked, the target
                            // steps back one zone. For example, a next level in locked zone 3
                            // targets zone 2.
                            var nextZoneInGlobalProgression = m_progressionService.LevelContentsTable.GetData(nextLevelInGlobalProgression).m_zoneNumber;
                            if (!m_progressionService.IsZoneUnlocked(nextZoneInGlobalProgression))
                            {
                                nextZoneInGlobalProgression -= 1;
                            }

                            m_targetZone = nextZoneInGlobalProgression;
                        }

                        // The target level is then derived from the chosen zone, and that call may
                        // also change the zone.
                        UpdateTargetLevelFromTargetZone();
                    }

                    m_fsm.Start(LevelSelectFSMDescriptor.State.ViewingZoneLevels);
                }
            }

            // This runs after the machine has started, so it uses whatever target zone the
            // levels-view enter handler left.
            m_uiController.Refresh(m_targetZone);

            LogAnalyticParameters();
        }

        /// <summary>
        /// Cancels a pending delayed show before hiding. Without this, a show queued just before a
        /// dialog opened could still bring the banners back over it.
        /// </summary>
        private void HideBanners()
        {
            if (m_showBannersCoroutine != null)
            {
                m_levelSelectView.StopCoroutine(m_showBannersCoroutine);
                m_showBannersCoroutine = null;
            }

            PsdkService.Instance.HideBanners();
        }

        /// <summary>
        /// Banners are shown only when nothing covers the map: no open dialog, no level card, no
        /// store, and the machine not in character select or the loot box store. A show that is
        /// already queued or has run is not queued again.
        /// </summary>
        private void ShowBannersIfNoDialogsAreOpen()
        {
            bool isNoDialogOpen = m_dialogService.GetNumberOfOpenDialogs() <= 0;
            bool isNoLevelInfoOpen = !m_uiController.IsLevelInfoOpen();
            bool isNoStoreOpen = !m_iapService.IsStoreOpen();

            bool stateIsNotCharacterSelect = !m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingCharacterSelect);
            bool stateIsNotLootBoxStoreViewing = !m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingLootBoxStore);

            if (isNoDialogOpen && isNoLevelInfoOpen && isNoStoreOpen && stateIsNotCharacterSelect
                && stateIsNotLootBoxStoreViewing && m_showBannersCoroutine == null)
            {
                // Wait a couple frames before shoing banners to ensure that dialogs have been destroyed
                m_showBannersCoroutine = WaitAndShowBanners();
                m_levelSelectView.StartCoroutine(m_showBannersCoroutine);
            }
        }

        /// <summary>
        /// Waits two end-of-frame yields, then shows the banners. It runs on the level select view,
        /// which is where HideBanners stops it. Finishing does not clear m_showBannersCoroutine;
        /// only HideBanners resets it, so no further show is queued until then.
        /// </summary>
        private IEnumerator WaitAndShowBanners()
        {
            const int k_framesToWaitBeforeShowingBanners = 2;
            for (int i = 0; i < k_framesToWaitBeforeShowingBanners; i++)
            {
                yield return new WaitForEndOfFrame();
            }

            PsdkService.Instance.ShowBanners();
        }

        /// <summary>
        /// Forces the zone-complete intro for zone 1 with level 16 targeted. It starts in zone
        /// select and then executes ViewZoneLevels.
        /// </summary>
        public void DebugStartWithZoneUnlockCeremonyIntro()
        {
            m_forceZoneCompleteCeremony = true;
            m_targetZone = 1;
            m_targetLevel = 16;
            m_fsm.Start(LevelSelectFSMDescriptor.State.ZoneSelect);
            m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.ViewZoneLevels);
        }

        /// <summary>
        /// The outro state has no incoming transition, so starting the machine directly in it is
        /// the only way in. The given zone is the one whose outro plays.
        /// </summary>
        public void StartWithZoneUnlockCeremonyOutro(int targetZone)
        {
            m_targetZone = targetZone;
            m_fsm.Start(LevelSelectFSMDescriptor.State.ZoneCompleteCeremonyOutro);
        }

        /// <summary>
        /// Ignored while a transition runs or when not in zone select. Because m_transitioning is
        /// already true when TransitionRoutine starts, that routine does not show the transition
        /// view on this path.
        /// </summary>
        public void TriggerSwitchToZone(int zoneNumber)
        {
            if (!m_transitioning && m_fsm.IsInState(LevelSelectFSMDescriptor.State.ZoneSelect))
            {
                m_transitioning = true;

                m_audioService.Play2DSound("ButtonSelect_Positive");

                m_targetZone = zoneNumber;
                // explicitly set to -1 to re-calculate on next Start call
                m_targetLevel = -1;

                // The -1 target level is recomputed in the levels-view enter handler, since it
                // arrives from zone select with no pending ceremony. The UI refresh below runs
                // before that, possibly while an interstitial is still open.
                TransitionToView(LevelSelectFSMDescriptor.Action.ViewZoneLevels, true);

                m_uiController.Refresh(m_targetZone);
            }
        }

        /// <summary>
        /// From character select it logs store analytics and backs out to the levels view. From the
        /// loot box store it just backs out. From any other state it retargets the zone of the next
        /// global level (-1 when none remains) and runs Back behind the transition screen with no
        /// interstitial.
        /// </summary>
        public void TriggerViewZoneSelect()
        {
            if (m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingCharacterSelect))
            {
                // The zone name lookup falls back to "Lobby", so zone -1 or an unlisted zone logs
                // "homeScreenLobby".
                var selectedZoneName = DictionaryUtils.GetValueOrDefault(GothIdentifiers.k_zoneNames, m_targetZone, "Lobby");
                var locationSource = string.Format("homeScreen{0}", selectedZoneName);

                m_analyticsService.LogParameter("locationSource", locationSource);
                m_analyticsService.LogParameter("shopType", "mainStore");

                m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.Back);
            }
            else if (m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingLootBoxStore))
            {
                m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.Back);
            }
            else
            {
                var nextLevelInGlobalProgression = m_progressionService.GetNextLevelInGlobalProgression();
                if (nextLevelInGlobalProgression == -1)
                {
                    // we have completed the game
                    m_targetZone = -1;
                }
                else
                {
                    m_targetZone = m_progressionService.LevelContentsTable.GetData(nextLevelInGlobalProgression).m_zoneNumber;
                }

                TransitionToView(LevelSelectFSMDescriptor.Action.Back, false);
            }
        }

        /// <summary>
        /// Per the descriptor, this only leads anywhere from the levels view.
        /// </summary>
        public void TriggerViewLootBoxStore()
        {
            m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.ViewLootBoxStore);
        }

        /// <summary>
        /// True when the device has network, an ad is ready, and at least one character other than
        /// None, All and Mavis is neither owned nor has used its free run in the target zone.
        /// </summary>
        public bool IsFreeRunAvailable()
        {
            if(Application.internetReachability == NetworkReachability.NotReachable || !m_adsService.AreAdsReady())
            {
                return false;
            }
            foreach (PlayerType playerType in Enum.GetValues(typeof(PlayerType)))
            {
                if (playerType == PlayerType.None || playerType == PlayerType.All || playerType == PlayerType.Mavis) {
                    continue;
                }

                if (!IsCharacterPurchased(playerType) && !m_progressionService.HasCharacterUsedFreeRun(m_targetZone, playerType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A character counts as owned when the default bank can afford one unit of the balance
        /// named after the player type's enum name.
        /// </summary>
        private bool IsCharacterPurchased(PlayerType playerType)
        {
            var account = m_bankService.GetAccount("DefaultPlayerBank");
            return account.CanAfford(playerType.ToString(), 1);
        }

        /// <summary>
        /// Only when character select was opened with auto-play does this clear the flag and replay
        /// the door click. The replayed click does nothing unless the machine is back in the levels
        /// view by then.
        /// </summary>
        public void OnSingleRunCharacterSelected()
        {
            if (m_shouldAutoPlayAfterCharacterSelection)
            {
                m_shouldAutoPlayAfterCharacterSelection = false;
                this.OnDoorClicked(m_targetLevel);
            }
        }

        /// <summary>
        /// Routes a door click. The free-run prompt wins when character selection was never shown,
        /// a free run exists and the level is 5 or higher, so level 3 never takes it. Otherwise, a
        /// level for all characters or for the selected one opens the level card. Any other level
        /// opens character select for the character it needs, and m_targetLevel is left unchanged
        /// in that case.
        /// </summary>
        public void OnDoorClicked(int levelNumber)
        {
            // The reset happens before the state check, so even an ignored click clears the
            // required character.
            m_currentRequiredCharacter = PlayerType.None;
            PlayerType characterType = m_progressionService.LevelContentsTable.GetData(levelNumber).m_playerType;

            if (!m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingZoneLevels))
            {
                return;
            }

            if (!m_progressionService.WasCharacterSelectionShown && IsFreeRunAvailable() && levelNumber>=5)
            {
                m_currentRequiredCharacter = characterType;
                m_targetLevel = levelNumber;
                TriggerViewCharacterSelect(true, characterType); 
            }
            else if (characterType == PlayerType.All || characterType == m_progressionService.ProgressionData.m_selectedPlayerType)
            {
                m_targetLevel = levelNumber;
                m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.ViewLevelInfo);
            }
            else
            {
                m_currentRequiredCharacter = characterType;
                m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.ViewCharacterSelect);
            }
        }

        /// <summary>
        /// Back from the levels view leads to zone select, after an interstitial attempt.
        /// </summary>
        public void OnElevatorLeftClicked()
        {
            if (m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingZoneLevels))
            {
                TransitionToView(LevelSelectFSMDescriptor.Action.Back, true);
            }
        }

        public void OnElevatorRightClicked()
        {
            if (m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingZoneLevels))
            {
                // Zone 4 skips the unlock check and always leaves like an unlocked zone.
                if (m_targetZone == 4)
                {
                    TransitionToView(LevelSelectFSMDescriptor.Action.Back, true);
                }
                else
                {
                    var isNextZoneUnlocked = m_progressionService.IsZoneUnlocked(m_targetZone + 1);
                    if (isNextZoneUnlocked)
                    {
                        TransitionToView(LevelSelectFSMDescriptor.Action.Back, true);
                    }
                    else
                    {
                        // Locked next zone: the tutorial runs, and its exit-zone-locked notification
                        // later calls TriggerExitZoneLocked, which removes its own observer.
                        m_notificationService.AddObserver(GothNotifications.k_tutorialExitZoneLocked, TriggerExitZoneLocked);
                        m_tutorialService.TriggerTutorial("TutorialZoneLocked");
                    }
                }
            }
        }

        /// <summary>
        /// Hides banners and loads the hotel scene. The callback runs once the new scene is loaded.
        /// m_transitioning is not cleared here, so this controller refuses further transitions
        /// afterwards.
        /// </summary>
        public void SwitchToHotel()
        {
            if (!m_transitioning)
            {
                m_transitioning = true;

                HideBanners();

                m_sceneService.SwitchToScene("Hotel", delegate
                {
                    var notificationData = new Dictionary<string, object>()
                    {
                        {"NewScene", "Hotel" }
                    };

                    // Posted in the new scene's loaded callback, carrying the scene name.
                    m_notificationService.PostNotification(GothNotifications.k_tutorialSceneChanged, null, notificationData);
                }, allowSameScene: false);
            }
        }

        /// <summary>
        /// Stores the auto-play flag and the required character before executing the action. This
        /// order matters because the enter handler reads m_currentRequiredCharacter.
        /// </summary>
        public void TriggerViewCharacterSelect(bool shouldAutoPlayerAfterCharacterSelection = false, PlayerType playerType = PlayerType.None)
        {
            if (m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingZoneLevels))
            {
                m_shouldAutoPlayAfterCharacterSelection = shouldAutoPlayerAfterCharacterSelection;
                m_currentRequiredCharacter = playerType;
                m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.ViewCharacterSelect);
            }
        }

        /// <summary>
        /// Logs a close click on the level card and returns to the levels view. In any other state
        /// nothing is logged.
        /// </summary>
        public void TriggerExitViewingLevelInfo()
        {
            if (m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingLevelInfo))
            {
                m_analyticsService.LogParameter("missionID", "NA");
                m_analyticsService.LogParameter("missionName", "hotelOverview");
                m_analyticsService.LogParameter("missionType", "regular");
                m_analyticsService.LogParameter("UIAction", "click");
                var uiName = "close";
                m_analyticsService.LogParameter("UIName", uiName);
                var uiLocation = string.Format("{0}_{1}", "popupLevelCard", uiName);
                m_analyticsService.LogParameter("UILocation", uiLocation);
                m_analyticsService.LogParameter("UIType", "closeButton");
                m_analyticsService.LogEvent("uiInteraction");

                m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.Back);
            }
        }

        /// <summary>
        /// Refused while a transition runs. The click analytics are logged before the energy check,
        /// so they are recorded even when the out-of-energy dialog opens instead.
        /// </summary>
        public void TriggerPlayTargetLevel()
        {
            if (!m_transitioning)
            {
                m_analyticsService.LogParameter("missionID", "NA");
                m_analyticsService.LogParameter("missionName", "hotelOverview");
                m_analyticsService.LogParameter("missionType", "regular");
                m_analyticsService.LogParameter("UIAction", "click");
                var uiName = "play";
                m_analyticsService.LogParameter("UIName", uiName);
                var uiLocation = string.Format("{0}_{1}", "popupLevelCard", uiName);
                m_analyticsService.LogParameter("UILocation", uiLocation);
                m_analyticsService.LogParameter("UIType", "button");
                m_analyticsService.LogEvent("uiInteraction");

                // Also reports whether the level is free. A free level loads without any energy
                // withdrawal or ceremony.
                var canPlayLevel = m_energyService.CanPlayLevel(m_targetLevel, out bool freeLevel);
                if (canPlayLevel)
                {
                    // Set before the pre-level interstitial and not cleared here, which blocks
                    // another play until this scene is left.
                    m_transitioning = true;

                    // The level loads from the interstitial callback, so it starts only after any
                    // ad has closed.
                    m_locationService.TryShowLocation(InterstitialLocation.PRE_LEVEL, delegate
                    {
                        if (freeLevel)
                        {
                            LoadLevel(m_targetZone, m_targetLevel);
                        }
                        else
                        {
                            Action loadLevel = delegate
                            {
                                LoadLevel(m_targetZone, m_targetLevel);
                            };

                            // One energy is withdrawn only when energy is not infinite and the
                            // level needs it. In that case the load waits for the energy-use
                            // ceremony to finish; otherwise it loads at once.
                            var shouldRequireEnergy = !m_energyService.IsInfinite() && EnergyConfig.DoesLevelRequireEnergy(m_targetLevel);
                            if (shouldRequireEnergy)
                            {
                                m_bankService.Withdraw("Energy", 1, "DefaultPlayerBank");

                                m_uiController.TriggerEnergyUseCeremony(delegate
                                {
                                    loadLevel();
                                });
                            }
                            else
                            {
                                loadLevel();
                            }
                        }
                    });
                }
                else
                {
                    var dialog = m_dialogService.PushOutOfEnergyDialog();
                    // Each push starts the dialog with no handlers, so only this pair runs.
                    dialog.OnPurchaseConfirmed += OnPurchaseEnergyConfirmed;
                    dialog.OnWatchAdConfirmed += OnWatchAdForEnergyConfirmed;
                }
            }
        }

        /// <summary>
        /// Outputs the target zone and returns true only in the levels view. Otherwise it returns
        /// false with zone 0.
        /// </summary>
        public bool GetCurrentZone(out int currentZone)
        {
            currentZone = 0;
            bool stateIsViewingZoneLevels = m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingZoneLevels);
            if (stateIsViewingZoneLevels)
            {
                currentZone = m_targetZone;
            }
            return stateIsViewingZoneLevels;
        }

        public void DebugRefreshUI()
        {
            m_uiController.Refresh(m_targetZone);
        }

        /// <summary>
        /// Dismisses and destroys the zone unlock dialog, destroys the transition view, stops the
        /// music, and removes the subscriptions made in the constructor and Initialise before the
        /// base dispose runs.
        /// </summary>
        public override void OnEntityDispose()
        {
            if (m_zoneUnlockDialog != null)
            {
                // A dialog still on the stack is dismissed before its object is destroyed.
                if (m_zoneUnlockDialog.IsPushed())
                {
                    m_dialogService.DismissDialog(m_zoneUnlockDialog);
                }
                UnityEngine.Object.Destroy(m_zoneUnlockDialog.gameObject);
                m_zoneUnlockDialog = null;
            }

            if (m_transitionView != null)
            {
                UnityEngine.Object.Destroy(m_transitionView.gameObject);
                m_transitionView = null;
            }

            m_notificationService.RemoveObserver(TriggerEnableHotelButton);

            if (m_musicTrack != null)
            {
                m_musicTrack.Stop();
            }

            if (m_audioService != null)
            {
                m_audioService.OnAudioPaused -= OnAudioPaused;
                m_audioService.OnAudioResume -= OnAudioResumed;
                m_audioService = null;
            }

            if (m_backButtonService != null)
            {
                m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
            }

            m_dialogService.OnDialogOpened -= HideBanners;
            m_dialogService.OnAllDialogsClosed -= ShowBannersIfNoDialogsAreOpen;

            StoreUIController.OnStoreOpened -= HideBanners;
            StoreUIController.OnStoreClosed -= ShowBannersIfNoDialogsAreOpen;

            LevelInfoUIView.OnLevelInfoOpened -= HideBanners;
            LevelInfoUIView.OnLevelInfoClosed -= ShowBannersIfNoDialogsAreOpen;

            m_notificationService.RemoveObserver(GothNotifications.k_sceneChanged, OnTutorialSceneChanged);

            base.OnEntityDispose();
        }

        /// <summary>
        /// Loads the level scene. Once it is loaded, this finds the scene's director and passes the
        /// zone, the level and the player type selected at that moment.
        /// </summary>
        private void LoadLevel(int zoneNumber, int levelNumber)
        {
            m_sceneService.SwitchToScene("Level", delegate
            {
                var localDirector = UnityEngine.Object.FindObjectOfType<LevelLocalDirector>();
                localDirector.Initialise(zoneNumber, levelNumber, m_progressionService.ProgressionData.m_selectedPlayerType);
            }, allowSameScene: false);
        }

        /// <summary>
        /// Clears m_transitioning. When coming from the levels view, it retargets the zone of the
        /// next global level. The highlight index is the zone minus one (zone 2 highlights index 1)
        /// and is skipped for -1. The map view and the active character are then hidden.
        /// </summary>
        private void StartZoneSelectState()
        {
            m_transitioning = false;

            if (m_fsm.WasInState(LevelSelectFSMDescriptor.State.ViewingZoneLevels))
            {
                var nextLevelInGlobalProgression = m_progressionService.GetNextLevelInGlobalProgression();
                if (nextLevelInGlobalProgression == -1)
                {
                    m_targetZone = -1;
                }
                else
                {
                    m_targetZone = m_progressionService.LevelContentsTable.GetData(nextLevelInGlobalProgression).m_zoneNumber;
                }
            }

            m_uiController.SetZoneSelectState();
            if (m_targetZone != -1)
            {
                m_uiController.ZoneSelectView.HighlightZone(m_targetZone - 1);
            }

            m_levelSelectView.gameObject.SetActive(false);

            if (m_activeCharacterController != null)
            {
                m_activeCharacterController.SetActive(false);
            }
        }

        /// <summary>
        /// Each exit from zone select adds a small satisfaction point.
        /// </summary>
        private void ExitZoneSelectState()
        {
            m_rateService.AddSmallSatisfaction();
        }

        /// <summary>
        /// There are three entry cases. After a ceremony ends, it reactivates the view and camera
        /// pan and offers a pending special offer, or else the rate prompt. After the level card
        /// closes, the view is left as it was. Any other entry rebuilds the zone view, activates
        /// the selected character, may recompute and recentre the target, runs pending ceremonies
        /// and highlights an unseen wolf-pup door.
        /// </summary>
        private void StartViewingZoneLevelsState()
        {
            if (m_fsm.WasInState(LevelSelectFSMDescriptor.State.ZoneCompleteCeremonyOutro) || m_fsm.WasInState(LevelSelectFSMDescriptor.State.LevelCompleteCeremony))
            {
                m_levelSelectView.gameObject.SetActive(true);
                m_uiController.SetViewingZoneLevelsState(m_targetZone);
                m_cameraController.CameraPan.SetActive(true);
                var triggeredSpecialOffer = TriggerPendingSpecialOffer();
                if (!triggeredSpecialOffer && m_rateService.ShouldShowRateUs())
                {
                    m_rateService.TryShowRateUs();
                }
            }
            else if (!m_fsm.WasInState(LevelSelectFSMDescriptor.State.ViewingLevelInfo))
            {
                m_levelSelectView.gameObject.SetActive(true);
                m_levelSelectView.Refresh(m_targetZone);

                m_uiController.Refresh(m_targetZone);
                m_uiController.SetViewingZoneLevelsState(m_targetZone);

                var playerType = m_progressionService.ProgressionData.m_selectedPlayerType;
                // A missing controller is only logged, and m_activeCharacterController keeps its
                // previous value.
                if (!m_characterControllers.ContainsKey(playerType))
                {
                    Debug.LogErrorFormat("Failed to find level select character controller for player type: {0}", playerType);
                }
                else
                {
                    m_activeCharacterController = m_characterControllers[playerType];
                    m_activeCharacterController.SetActive(true);
                }

                // Coming back from character select keeps the target level and camera. Other
                // entries recompute the target unless the player is returning from a level or a
                // ceremony is pending, then centre the camera on it.
                if (!m_fsm.WasInState(LevelSelectFSMDescriptor.State.ViewingCharacterSelect))
                {
                    var ceremonyPending = IsCeremonyPending();
                    if (!m_enteringFromLevel && !ceremonyPending)
                    {
                        UpdateTargetLevelFromTargetZone();
                    }
                    m_enteringFromLevel = false;

                    m_cameraController.Reset(m_targetLevel);
                }

                m_analyticsService.LogParameter("characterName", playerType.ToString());

                // When a ceremony fires, the rate prompt is held back and the door highlight is
                // skipped.
                var triggeredCeremony = TriggerPendingCeremonies();

                CheckSatisfactionPoints(!triggeredCeremony);

                if (!triggeredCeremony)
                {
                    bool levelHasUnseenWolfPup = false;

                    // A level counts as having an unseen wolf pup when it has no saved data yet,
                    // or when its contents list a unique collectible and its saved data has no
                    // wolf pup. A never-played target level therefore gets its door highlighted.
                    // Zone 0 is never checked.
                    if (m_targetZone != 0)
                    {
                        if (!m_progressionService.ProgressionData.m_levelData.ContainsKey(m_targetLevel))
                        {
                            levelHasUnseenWolfPup = true;
                        }
                        else if (m_progressionService.LevelContentsTable.GetData(m_targetLevel).m_uniqueCollectible
                            && !m_progressionService.ProgressionData.m_levelData[m_targetLevel].m_wolfPup)
                        {
                            levelHasUnseenWolfPup = true;
                        }
                    }

                    if (levelHasUnseenWolfPup)
                    {
                        m_levelSelectView.GetDoorView(m_targetLevel).TriggerHighlightDoor();
                    }
                }
            }

            // Only returns from the level card or character select play the close sound.
            if (m_fsm.WasInState(LevelSelectFSMDescriptor.State.ViewingLevelInfo) || m_fsm.WasInState(LevelSelectFSMDescriptor.State.ViewingCharacterSelect))
            {
                m_audioService.Play2DSound("UIPanelClose");
            }

            // TriggerPendingCeremonies may already have moved the machine into a ceremony state,
            // and this check keeps the tutorial and daily reward out of that case.
            if (m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingZoneLevels))
            {
                m_tutorialService.CheckHotelTutorialProgress();

                if (!m_dialogService.AreDialogsOpen())
                {
                    m_uiController.ShowDailyReward();
                }
            }

            // Runs on every entry. The banners still stay hidden if the checks in that method find
            // anything covering the map.
            ShowBannersIfNoDialogsAreOpen();
        }

        /// <summary>
        /// Leaving the levels view always hides banners. The next entry decides whether to show
        /// them again.
        /// </summary>
        private void ExitViewingZoneLevelsState()
        {
            HideBanners();
        }

        /// <summary>
        /// Setting this flag stops OnDoorClicked from taking the free-run branch while the flag
        /// stays set.
        /// </summary>
        private void StartViewingCharacterSelectState()
        {
            m_progressionService.WasCharacterSelectionShown = true;

            m_audioService.Play2DSound("UIPanelOpen");

            // Stops any camera drift before the panel opens.
            m_levelSelectView.CameraPan.ResetVelocity();

            m_uiController.SetViewingCharacterSelectState(m_currentRequiredCharacter);
        }

        private void ExitViewingCharacterSelectState()
        {
            m_rateService.AddSmallSatisfaction();
        }

        private void StartViewingLevelInfoState()
        {
            m_audioService.Play2DSound("UIPanelOpen");
            m_uiController.SetViewingLevelInfoState(m_targetLevel);
        }

        private void ExitViewingLevelInfoState()
        {
            m_uiController.ExitViewingLevelInfoState();
        }

        private void StartViewingLootBoxStore()
        {
            m_uiController.SetViewingLootBoxStoreState();
        }

        /// <summary>
        /// Leaving the loot box store adds a small satisfaction point and hides the store UI.
        /// </summary>
        private void ExitViewingLootBoxStore()
        {
            m_rateService.AddSmallSatisfaction();
            m_uiController.LootBoxStoreUI.HideStore();
        }

        /// <summary>
        /// When the next zone is still locked, the ceremony starts at once. When it is unlocked,
        /// the zone unlock dialog is shown first, and its OK callback starts the ceremony. The
        /// ceremony disables camera panning, teleports the character and runs the start coroutine
        /// through GlobalDirector.
        /// </summary>
        private void StartZoneCompleteCeremonyIntro()
        {
            Action onOkOnCompleteCeremonyDialogPressed = delegate
            {
                m_uiController.SetZoneCompleteCeremonyState(m_targetZone);

                m_cameraController.SetCameraPanActive(false);

                m_activeCharacterController.TeleportToClosestIdle();

                GlobalDirector.ExecuteCoroutine(ZoneCompleteCeremonyStartCoroutine());
            };

            bool nextZoneUnlocked = m_progressionService.IsZoneUnlocked(m_targetZone + 1);
            if (!nextZoneUnlocked)
            {
                onOkOnCompleteCeremonyDialogPressed();
            }
            else
            {
                var localisationService = GlobalDirector.Service<LocalisationService>();
                string titleMessage = localisationService.GetLocalisedText("Game", "ZoneCeremonyOutroTitle");
                string bodyMessage = localisationService.GetLocalisedText("Game", "ZoneCeremonyOutroBody");
                // The body text is a format string filled with the zone number, so zone 2 puts 2
                // in its {0}.
                bodyMessage = string.Format(bodyMessage, m_targetZone);

                m_zoneUnlockDialog.Refresh(titleMessage, bodyMessage, m_targetZone, onOkOnCompleteCeremonyDialogPressed);
                m_dialogService.PushDialog(m_zoneUnlockDialog);
            }
        }

        /// <summary>
        /// Rebuilds the zone view and activates the selected character. It locks the camera at axis
        /// ratio zero and places the character inside the left elevator on a background sorting
        /// layer, and the end coroutine then walks it out.
        /// </summary>
        private void StartZoneCompleteCeremonyOutro()
        {
            m_levelSelectView.gameObject.SetActive(true);
            m_levelSelectView.Refresh(m_targetZone);

            m_uiController.Refresh(m_targetZone);
            m_uiController.SetZoneCompleteCeremonyState(m_targetZone);

            var playerType = m_progressionService.ProgressionData.m_selectedPlayerType;
            if (!m_characterControllers.ContainsKey(playerType))
            {
                Debug.LogErrorFormat("Failed to find level select character controller for player type: {0}", playerType);
            }
            else
            {
                m_activeCharacterController = m_characterControllers[playerType];
                m_activeCharacterController.SetActive(true);
            }

            m_cameraController.SetCameraPanActive(false);
            m_cameraController.CameraPan.ResetToAxisRatio(0.0f, 0.0f);

            m_activeCharacterController.View.SetInsideElevatorLeft();

            m_activeCharacterController.View.MeshRenderer.sortingLayerName = SortingLayerName.Background4.ToString();
            m_activeCharacterController.View.MeshRenderer.sortingOrder = 102;

            GlobalDirector.ExecuteCoroutine(ZoneCompleteCeremonyEndCoroutine());
        }

        /// <summary>
        /// Locks the next door for the animation and records its unlock encounter before the
        /// coroutine runs. For a target of 7, door 8 is locked and "EncounterLevelUnlock_8" is set,
        /// so the trigger check will not pick that level again even if the ceremony is cut short.
        /// </summary>
        private void StartLevelCompleteCeremony()
        {
            m_uiController.SetLevelCompleteCeremonyState();

            m_cameraController.SetCameraPanActive(false);

            m_levelSelectView.ForceLockRoom(m_targetLevel + 1);

            m_encounterService.SetEncountered(k_encounterLevelUnlock + (m_targetLevel + 1), true);

            GlobalDirector.ExecuteCoroutine(LevelCompleteCeremony());
        }

        /// <summary>
        /// If the premium balance is short, this opens the premium store and keeps both handlers
        /// attached, so the dialog still works after buying. Otherwise it detaches them, withdraws
        /// the cost, deposits an amount equal to the maximum energy balance and dismisses the
        /// displayed dialogs.
        /// </summary>
        private void OnPurchaseEnergyConfirmed(OutOfEnergyDialog dialog)
        {
            var dataService = GlobalDirector.Service<GothDataService>();
            var energyCost = dataService.GetEnergyCost();

            BankAccount account = m_bankService.GetAccount("DefaultPlayerBank");
            if (!account.CanAfford("Premium", energyCost))
            {
                m_analyticsService.LogParameter("buttonSource", "outOfGems");
                var iapService = GlobalDirector.Service<IAPService>();
                iapService.ShowStore(IAPType.Premium);
            }
            else
            {
                dialog.OnPurchaseConfirmed -= OnPurchaseEnergyConfirmed;
                dialog.OnWatchAdConfirmed -= OnWatchAdForEnergyConfirmed;

                account.Withdraw("Premium", energyCost);

                m_audioService.Play2DSound("PremiumCurrency");

                int maxEnergy = account.GetMaximumBalance("Energy");
                account.Deposit("Energy", maxEnergy);

                m_dialogService.DismissDisplayedDialogs();
            }
        }

        /// <summary>
        /// Logs the watch-ad click with an impression count of 1, requests the rewarded ad, and
        /// detaches both handlers immediately, so later button presses on that dialog no longer
        /// reach this controller.
        /// </summary>
        private void OnWatchAdForEnergyConfirmed(OutOfEnergyDialog dialog)
        {
            m_analyticsService.LogParameter("rvOrigin", "outOfEnergy");
            m_analyticsService.LogParameter("rvType", "rvStamina");
            var impressionParams = new JsonDictionary
                {
                    { "rvImpression", 1 }
                };

            m_analyticsService.LogParameter("UIAction", "click");
            var uiName = "watchAd";
            m_analyticsService.LogParameter("UIName", uiName);
            var uiLocation = string.Format("{0}_{1}", "popupRefillStamina", uiName);
            m_analyticsService.LogParameter("UILocation", uiLocation);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction", impressionParams);

            m_adsService.ShowRewardedAd(AdsService.AdType.RefillStamina, OnAdClosed);

            dialog.OnPurchaseConfirmed -= OnPurchaseEnergyConfirmed;
            dialog.OnWatchAdConfirmed -= OnWatchAdForEnergyConfirmed;
        }

        /// <summary>
        /// Dismisses the displayed dialogs in either case. A finished ad deposits one energy; a
        /// failed one shows a single-button connection message.
        /// </summary>
        private void OnAdClosed(bool success)
        {
            m_dialogService.DismissDisplayedDialogs();
            if (success)
            {
                m_bankService.Deposit("Energy", 1, "DefaultPlayerBank");
            }
            else
            {
                var localisationService = GlobalDirector.Service<LocalisationService>();
                var titleMessage = localisationService.GetLocalisedText("Game", "ConnectionUnavailableTitle");
                var bodyMessage = localisationService.GetLocalisedText("Game", "ConnectionUnavailableBody");

                var dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
                dialogService.PushSingleButtonDialog(titleMessage, bodyMessage);
            }
        }

        /// <summary>
        /// Detaches both handlers before dismissing, so the dialog instance keeps no reference back
        /// to this controller.
        /// </summary>
        private void OnBackWrongCharacterDialog(WrongCharacterDialog dialog)
        {
            dialog.OnBack -= OnBackWrongCharacterDialog;
            dialog.OnCharacterSelect -= OnViewCharacterSelect;

            dialog.TriggerDismiss();
        }

        /// <summary>
        /// Detaches and dismisses the same way as the back handler, then opens character select.
        /// Per the descriptor, that only leads anywhere from the levels view.
        /// </summary>
        private void OnViewCharacterSelect(WrongCharacterDialog dialog)
        {
            dialog.OnBack -= OnBackWrongCharacterDialog;
            dialog.OnCharacterSelect -= OnViewCharacterSelect;

            dialog.TriggerDismiss();

            m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.ViewCharacterSelect);
        }

        /// <summary>
        /// Runs the routine through GlobalDirector rather than the level select view.
        /// </summary>
        private void TransitionToView(LevelSelectFSMDescriptor.Action action, bool viewInterstitial)
        {
            GlobalDirector.ExecuteCoroutine(TransitionRoutine(action, viewInterstitial));
        }

        /// <summary>
        /// Shows the transition view unless a transition is already flagged. It then runs the
        /// action at once or from the interstitial callback, waits for that callback, hides the
        /// view and clears the flag. If the view is inactive, both the wait and the hide are
        /// skipped, and the flag is cleared even while an ad may still be open.
        /// </summary>
        private IEnumerator TransitionRoutine(LevelSelectFSMDescriptor.Action action, bool viewInterstitial)
        {
            if (!m_transitioning)
            {
                m_transitioning = true;

                yield return m_transitionView.Show();
            }

            bool adShowing = false;
            if (viewInterstitial)
            {
                // Set before the call so that the wait below still holds if the callback runs on a
                // later frame.
                adShowing = true;
                m_locationService.TryShowLocation(InterstitialLocation.GENERIC_LOCATION, delegate
                {
                    m_fsm.ExecuteAction(action);
                    adShowing = false;
                });
            }
            else
            {
                m_fsm.ExecuteAction(action);
            }

            if (m_transitionView.gameObject.activeSelf)
            {
                yield return new WaitUntil(() => !adShowing);
                yield return m_transitionView.Hide();
            }

            m_transitioning = false;
        }

        /// <summary>
        /// Adds large satisfaction the first time level 4 is the last played (recorded as encounter
        /// "Level4"), or for any level above 4 with more than 2 stars; otherwise it adds small
        /// satisfaction. Level 6 with 3 stars gives large, and with 2 stars gives small. It then
        /// may show the rate prompt when allowed.
        /// </summary>
        private void CheckSatisfactionPoints(bool allowShowRateUS)
        {
            bool earnedLargeSatisfaction = false;

            var lastPlayedLevel = m_progressionService.GetLastPlayedLevel();

            if (lastPlayedLevel == 4)
            {
                string encounter = string.Format("{0}{1}", "Level", lastPlayedLevel);

                if (!m_encounterService.IsEncountered(encounter))
                {
                    m_encounterService.SetEncountered(encounter, false);

                    earnedLargeSatisfaction = true;
                }
            }

            if (lastPlayedLevel > 4
                && m_progressionService.ProgressionData.m_levelData[lastPlayedLevel].m_stars > 2)
            {
                earnedLargeSatisfaction = true;
            }

            if (earnedLargeSatisfaction)
            {
                m_rateService.AddLargeSatisfaction();
            }
            else
            {
                m_rateService.AddSmallSatisfaction();
            }

            if (allowShowRateUS && m_rateService.ShouldShowRateUs())
            {
                m_rateService.TryShowRateUs();
            }
        }

        /// <summary>
        /// When forced, it executes the intro action immediately and returns true. Otherwise it is
        /// true only when the last played level has saved data, lies in zones 1 to 3, is its zone's
        /// last non-character level and the zone completion encounter is not yet recorded.
        /// </summary>
        private bool CheckFullZoneCompleteCeremonyTrigger()
        {
            bool ceremonyNeeded = false;

            if (m_forceZoneCompleteCeremony)
            {
                m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.ZoneCompleteCeremonyIntro);

                ceremonyNeeded = true;
            }
            else
            {
                int lastPlayedLevel = m_progressionService.ProgressionData.m_lastPlayedLevel;

                if (m_progressionService.ProgressionData.m_levelData.ContainsKey(lastPlayedLevel))
                {
                    int lastPlayedLevelZone = m_progressionService.LevelContentsTable.GetData(lastPlayedLevel).m_zoneNumber;

                    if (lastPlayedLevelZone >= 1 && lastPlayedLevelZone < 4)
                    {
                        int lastLevelInZone = m_progressionService.GetZoneLastNonCharacterLevel(lastPlayedLevelZone);

                        if (lastPlayedLevel == lastLevelInZone)
                        {
                            string encounterFullZoneComplete = string.Format(k_formatEndZoneEncounter, lastPlayedLevelZone);
                            if (!m_encounterService.IsEncountered(encounterFullZoneComplete))
                            {
                                ceremonyNeeded = true;
                            }
                        }
                    }
                }
            }

            return ceremonyNeeded;
        }

        /// <summary>
        /// True only when the last played level has saved data, is in zone 1 or higher, is for all
        /// characters, is not its zone's last non-character level, the next level has no saved data
        /// and the next level's unlock encounter is not recorded. For example, a first finish of
        /// level 7 with level 8 untouched returns true.
        /// </summary>
        private bool CheckLevelCompleteCeremonyTrigger()
        {
            var lastPlayedLevel = m_progressionService.ProgressionData.m_lastPlayedLevel;
            if (!m_progressionService.ProgressionData.m_levelData.ContainsKey(lastPlayedLevel))
            {
                return false;
            }

            LevelContentData lastPlayedLevelData = m_progressionService.LevelContentsTable.GetData(lastPlayedLevel);

            // Dont cery for hotel
            if (lastPlayedLevelData.m_zoneNumber < 1 || lastPlayedLevelData.m_playerType != PlayerType.All)
            {
                return false;
            }

            // Dont ceremony for last level of zone
            if (lastPlayedLevel == m_progressionService.GetZoneLastNonCharacterLevel(lastPlayedLevelData.m_zoneNumber))
            {
                return false;
            }

            // Dont cery for already cleared level
            if (m_progressionService.ProgressionData.m_levelData.ContainsKey(lastPlayedLevel + 1))
            {
                return false;
            }

            // dont show for wolfpup finish
            var lastLevelData =  m_progressionService.LevelContentsTable.GetData(lastPlayedLevel);
            if (lastLevelData.m_playerType != PlayerType.All)
            {
                return false;
            }


            // Dont cery for already encounterd level
            if (m_encounterService.IsEncountered(k_encounterLevelUnlock + (lastPlayedLevel + 1)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when a level in zones 1 to 3 was last played, the next zone is unlocked, and that
        /// zone's completion encounter has been counted fewer than 2 times.
        /// </summary>
        private bool CheckWolfPupZoneCompleteCeremonyTrigger()
        {
            var lastPlayedLevel = m_progressionService.ProgressionData.m_lastPlayedLevel;
            if (lastPlayedLevel == -1)
            {
                return false;
            }

            var lastPlayedData = m_progressionService.LevelContentsTable.GetData(lastPlayedLevel);

            // Dont cery for hotel
            if (lastPlayedData.m_zoneNumber < 1 || 
                lastPlayedData.m_zoneNumber >= 4)
            {
                return false;
            }

            // Dont ceremony in a locked zone
            if (!m_progressionService.IsZoneUnlocked(lastPlayedData.m_zoneNumber + 1))
            {
                return false;
            }

            var encounter = string.Format(k_formatEndZoneEncounter, lastPlayedData.m_zoneNumber);
            
            if (m_encounterService.GetNumberOfTimesEcountered(encounter) >= 2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pans the camera to a fixed position. If the next zone is locked, it starts the
        /// zone-locked tutorial. Otherwise it records the zone completion, plays the right elevator
        /// unlock and open, walks the character in, closes it and reloads this scene, asking the
        /// new director to run the end ceremony for the next zone. The unlock-to-reload waits add
        /// up to 0.8+3.5+1.3+1.5 = 7.1 seconds.
        /// </summary>
        private IEnumerator ZoneCompleteCeremonyStartCoroutine()
        {
            yield return new WaitForSeconds(0.8f);

            bool moving = true;
            m_cameraController.MoveTo(145.0f, delegate { moving = false; });

            yield return new WaitUntil(() => !moving);

            yield return new WaitForSeconds(0.1f);

            bool nextZoneUnlocked = m_progressionService.IsZoneUnlocked(m_targetZone + 1);
            if (!nextZoneUnlocked)
            {
                m_notificationService.AddObserver(GothNotifications.k_tutorialExitZoneLocked, TriggerExitZoneLocked);
                m_tutorialService.TriggerTutorial("TutorialZoneLocked");
            }
            else
            {
                var encounterID = string.Format(k_formatEndZoneEncounter, m_targetZone);
                // Recorded before the animations start, so it counts even if the scene is left
                // mid-ceremony.
                m_encounterService.SetEncountered(encounterID, true);

                m_levelSelectView.ElevatorRight.TriggerUnlockCeremony();

                yield return new WaitForSeconds(0.8f);

                m_levelSelectView.ElevatorRight.TriggerOpen();

                yield return new WaitForSeconds(3.5f);

                m_activeCharacterController.MoveToElevatorRight();

                yield return new WaitForSeconds(1.3f);

                // Uses the same sorting layer and order the outro starts with.
                m_activeCharacterController.View.MeshRenderer.sortingLayerName = SortingLayerName.Background4.ToString();
                m_activeCharacterController.View.MeshRenderer.sortingOrder = 102;

                m_levelSelectView.ElevatorRight.TriggerClose();

                yield return new WaitForSeconds(1.5f);

                // allowSameScene is true because this reloads the scene that is already open.
                m_sceneService.SwitchToScene("LevelSelect", delegate
                {
                    var localDirector = UnityEngine.Object.FindObjectOfType<LevelSelectLocalDirector>();
                    localDirector.TriggerZoneCompleteCeremonyEnd(m_targetZone + 1);
                }, allowSameScene: true);
            }
        }

        /// <summary>
        /// Opens the left elevator and restores the character to the player layer, order 1. It
        /// walks the character to the first door while the camera pans to the first door offset
        /// plus 6, and closes the elevator mid-pan. It then shows the zone unlock dialog with the
        /// zone's localised name and returns to the levels view.
        /// </summary>
        private IEnumerator ZoneCompleteCeremonyEndCoroutine()
        {
            yield return new WaitForSeconds(0.8f);

            m_levelSelectView.ElevatorLeft.TriggerOpen();

            yield return new WaitForSeconds(3.8f);

            m_activeCharacterController.View.MeshRenderer.sortingLayerName = SortingLayerName.Player.ToString();
            m_activeCharacterController.View.MeshRenderer.sortingOrder = 1;

            m_activeCharacterController.MoveToFirstDoorIndex();

            yield return new WaitForSeconds(0.2f);

            bool moving = true;
            m_cameraController.MoveTo(LevelSelectFactory.k_initialDoorOffset.x + 6.0f, delegate { moving = false; });

            yield return new WaitForSeconds(0.5f);

            m_levelSelectView.ElevatorLeft.TriggerClose();

            yield return new WaitUntil(() => !moving);

            yield return new WaitForSeconds(0.15f);

            var localisationService = GlobalDirector.Service<LocalisationService>();
            var titleMessage = localisationService.GetLocalisedText("Game", "ZoneCeremonyIntroTitle");
            var bodyMessage = localisationService.GetLocalisedText("Game", "ZoneCeremonyIntroBody");
            // The key is the prefix plus the zone number, so zone 3 reads "Zone3".
            var zoneName = localisationService.GetLocalisedText("Game", (k_zoneMasterTextPrefix + m_targetZone.ToString()));
            bodyMessage = string.Format(bodyMessage, zoneName);

            m_zoneUnlockDialog.Refresh(titleMessage, bodyMessage, m_targetZone, null);
            m_dialogService.PushDialog(m_zoneUnlockDialog);

            // The dialog is already pushed when the levels-view enter handler runs, so that
            // handler's open-dialog checks see it.
            m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.ViewZoneLevels);
        }

        /// <summary>
        /// Hides the finished door's stars, waits for the scene service to go idle, plays the star
        /// ceremony, pans to the next door, plays its unlock and returns to the levels view.
        /// Because the previous state is LevelCompleteCeremony, the enter handler takes its
        /// post-ceremony branch.
        /// </summary>
        private IEnumerator LevelCompleteCeremony()
        {
            LevelDoorView previousDoor = m_levelSelectView.GetDoorView(m_targetLevel);
            previousDoor.ForceDisableStars();

            // The ceremony waits until any scene switch has settled before animating.
            yield return new WaitUntil(() => m_sceneService.CurrentState == SceneService.State.Idle);

            yield return new WaitForSeconds(0.6f);

            bool starsCeremonyComplete = false;
            previousDoor.TriggerStarsCeremony(m_progressionService, delegate
            {
                starsCeremonyComplete = true;
            });

            yield return new WaitUntil(() => starsCeremonyComplete == true);

            yield return new WaitForSeconds(0.2f);

            bool moving = true;
            LevelDoorView nextDoor = m_levelSelectView.GetDoorView(m_targetLevel + 1);
            m_cameraController.MoveTo(nextDoor.transform.localPosition.x, delegate { moving = false; });

            yield return new WaitUntil(() => !moving);

            yield return new WaitForSeconds(0.2f);

            nextDoor.TriggerUnlockCeremony(m_progressionService);

            yield return new WaitForSeconds(1.5f);

            m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.ViewZoneLevels);
        }

        private void OnAudioPaused()
        {
            if (m_musicTrack != null)
            {
                m_musicTrack.Mute();
            }
        }

        private void OnAudioResumed()
        {
            if (m_musicTrack != null)
            {
                m_musicTrack.Unmute();
            }
        }

        private void TriggerEnableHotelButton(Notification notification)
        {
            m_uiController.SetHotelButtonState(true);
        }

        /// <summary>
        /// Called once through the exit-zone-locked notification and removes its own observer straight away. It
        /// clears the force flag, returns to the levels view if needed and recentres the camera.
        /// </summary>
        private void TriggerExitZoneLocked(Notification notification)
        {
            // Removing the observer first keeps a repeated notification from running this twice.
            m_notificationService.RemoveObserver(TriggerExitZoneLocked);
            m_forceZoneCompleteCeremony = false;

            m_cameraController.SetCameraPanActive(true);

            // The zone intro has a Back entry to the levels view. From the levels view itself, no
            // action is needed.
            if (!m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingZoneLevels))
            {
                m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.Back);
            }

            UpdateTargetLevelFromTargetZone();
            m_cameraController.Reset(m_targetLevel);
        }

        /// <summary>
        /// Logs the location source for the target zone as both the rewarded-ad origin and the
        /// location source. An unlisted zone gives "homeScreenLobby".
        /// </summary>
        private void LogAnalyticParameters()
        {
            var selectedZoneName = DictionaryUtils.GetValueOrDefault(GothIdentifiers.k_zoneNames, m_targetZone, "Lobby");
            var locationSource = string.Format("homeScreen{0}", selectedZoneName);

            m_analyticsService.LogParameter("rvOrigin", locationSource);
            m_analyticsService.LogParameter("locationSource", locationSource);

            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", "hotelOverview");
        }

        /// <summary>
        /// Runs the first pending ceremony, clears its flag and reports whether one ran. The
        /// full-zone path adds large satisfaction and records the zone completion before the intro.
        /// The wolf-pup path retargets the zone's last non-character level, recentres the camera
        /// and teleports the character before the intro.
        /// </summary>
        private bool TriggerPendingCeremonies()
        {
            bool ceremonyTriggered = false;

            if (m_triggerFullZoneComplete)
            {
                int lastPlayedLevel = m_progressionService.ProgressionData.m_lastPlayedLevel;
                int lastPlayedLevelZone = m_progressionService.LevelContentsTable.GetData(lastPlayedLevel).m_zoneNumber;

                string encounterFullZoneComplete = string.Format(k_formatEndZoneEncounter, lastPlayedLevelZone);

                m_rateService.AddLargeSatisfaction();
                m_encounterService.SetEncountered(encounterFullZoneComplete, true);
                m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.ZoneCompleteCeremonyIntro);

                ceremonyTriggered = true;
                m_triggerFullZoneComplete = false;
            }
            else if (m_triggerLevelComplete)
            {
                m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.LevelCompleteCeremony);

                ceremonyTriggered = true;
                m_triggerLevelComplete = false;
            }
            else if (m_triggerWolfPupZoneComplete)
            {
                m_targetLevel = m_progressionService.GetZoneLastNonCharacterLevel(m_targetZone);

                m_cameraController.Reset(m_targetLevel);

                m_activeCharacterController.TeleportToClosestIdle();
                m_fsm.ExecuteAction(LevelSelectFSMDescriptor.Action.ZoneCompleteCeremonyIntro);

                ceremonyTriggered = true;
                m_triggerWolfPupZoneComplete = false;
            }

            return ceremonyTriggered;
        }

        /// <summary>
        /// The returned flag tells the post-ceremony branch whether to skip the rate prompt.
        /// </summary>
        private bool TriggerPendingSpecialOffer()
        {
            var specialOfferService = GlobalDirector.Service<SpecialOfferService>();
            return specialOfferService.ShowPendingSpecialOffer();
        }

        /// <summary>
        /// Zone 0, fully progressed zones and a finished game all target the zone's first level.
        /// Otherwise an unlocked next global level wins and also resets the zone: for target zone 2
        /// with next level 20 unlocked in zone 3, the result is level 20 and zone 3. A locked next
        /// level targets the zone's first missing wolf-pup level.
        /// </summary>
        private void UpdateTargetLevelFromTargetZone()
        {
            if (m_targetZone == 0)
            {
                m_targetLevel = m_progressionService.GetFirstLevelOfZone(m_targetZone);
            }
            else
            {
                var isZoneFullyProgressed = m_progressionService.IsZoneFullyProgressed(m_targetZone);
                if (isZoneFullyProgressed)
                {
                    m_targetLevel = m_progressionService.GetFirstLevelOfZone(m_targetZone);
                }
                else
                {
                    var nextLevelInGlobalProgression = m_progressionService.GetNextLevelInGlobalProgression();
                    if (nextLevelInGlobalProgression == -1)
                    {
                        m_targetLevel = m_progressionService.GetFirstLevelOfZone(m_targetZone);
                    }
                    else
                    {
                        var isLevelUnlocked = m_progressionService.IsLevelUnlocked(nextLevelInGlobalProgression);
                        if (isLevelUnlocked)
                        {
                            m_targetLevel = nextLevelInGlobalProgression;
                            m_targetZone = m_progressionService.LevelContentsTable.GetData(m_targetLevel).m_zoneNumber;
                        }
                        else
                        {
                            m_targetLevel = m_progressionService.GetFirstMissingWolfPupLevel(m_targetZone);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True while any of the three flags set by Start has not yet been used by
        /// TriggerPendingCeremonies.
        /// </summary>
        private bool IsCeremonyPending()
        {
            return m_triggerFullZoneComplete || m_triggerLevelComplete || m_triggerWolfPupZoneComplete;
        }

        /// <summary>
        /// Does nothing while an overlay is active. Character select and the loot box store back
        /// out only when no dialog is open, and the level card closes. Zone select reloads the
        /// level select scene. The levels view goes to the landing scene unless a store was just
        /// dismissed, a dialog is open, or a scene switch is already running.
        /// </summary>
        private void OnBackButtonPressed()
        {
            if (m_dialogService.IsOverlayActive())
            {
                return;
            }

            if (m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingCharacterSelect))
            {
                if (m_dialogService.AreDialogsOpen()) return;
                m_uiController.CharacterSelectUI.TriggerBack();
            }
            else if (m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingLootBoxStore))
            {
                if (m_dialogService.AreDialogsOpen()) return;
                TriggerViewZoneSelect();
            }
            else if (m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingLevelInfo))
            {
                TriggerExitViewingLevelInfo();
            }            
            else if (m_fsm.IsInState(LevelSelectFSMDescriptor.State.ZoneSelect))
            {
                if (!m_sceneService.IsTransitioning())
                {
                    m_sceneService.SwitchToScene("LevelSelect", delegate { }, allowSameScene: true);
                }
            }
            else if (m_fsm.IsInState(LevelSelectFSMDescriptor.State.ViewingZoneLevels))
            {
                if (m_iapService.WasStoreJustDismissed())
                {
                    return;
                }

                if(m_dialogService.AreDialogsOpen())
                {
                    return;
                }
                   
                if (!m_sceneService.IsTransitioning())
                {
                    m_sceneService.SwitchToScene("Landing", null, allowSameScene: false);
                }
            }
        }

        private void OnTutorialSceneChanged(Notification notification)
        {
            HideBanners();
        }
        
        /// <summary>
        /// Needs both a ready timed loot box and a ready ad.
        /// </summary>
        public bool IsRVGiftAvaliable()
        {
            return m_lootBoxService.IsTimeBoxReady() && m_adsService.AreAdsReady();
        }

        /// <summary>
        /// True when the default bank holds at least the loot box service's key cost in keys.
        /// </summary>
        private bool IsKeyGiftAvaliable()
        {
            var account = m_bankService.GetAccount("DefaultPlayerBank");
            return account.CanAfford("LootBoxKey", m_lootBoxService.m_keyCost);
        }
        
        /// <summary>
        /// Returns TwoPlus when both gifts are available, OnePlus when exactly one is, and None
        /// otherwise.
        /// </summary>
        public LootBoxNotifications ShowLootBoxNotification()
        {
            if (IsRVGiftAvaliable() && IsKeyGiftAvaliable())
            {
                return LootBoxNotifications.TwoPlus;
            }
            else if (IsRVGiftAvaliable() || IsKeyGiftAvaliable())
            {
                return LootBoxNotifications.OnePlus;
            }
            return LootBoxNotifications.None;
        }
    }
}
