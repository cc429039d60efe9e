/*
 * Runs one loaded level as a state machine, from creating its entities through play, death,
 * revive, success and failure, and hands the player back to a new Level scene or to LevelSelect.
 * The constructor collects local and global services, loads the level's audio bank, decides
 * whether boosts can be chosen, wires UI callbacks, binds each state to its handlers and starts in
 * CreatingEntities. The public Initialise call moves the machine to Initialising, which sets up
 * the player, objectives, analytics, input, camera and UI, then fires Play into PrePlaying.
 * PrePlaying polls each update until the scene service is idle, then goes to BoostSelection or
 * straight to Playing. While Playing, the level-completed and player-killed notifications lead to
 * LevelSuccess or Dead, and UI callbacks drive revive, retry and quit; OnEntityDispose removes the
 * subscriptions the controller added.
 */
using System;
using System.Collections.Generic;

using CoreFramework;
using CoreFramework.Extensions;
using CoreFramework.Json;

using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

using TabTale.Plugins.PSDK;

using UnityEngine;
using Object = UnityEngine.Object;

namespace Goth
{
    /// <summary>
    /// A level entity whose behaviour is driven by m_fsm; EntityUpdate advances the machine each
    /// tick, and almost every other method is a state entry, a state exit, or a UI or service
    /// callback that fires an FSM action or switches scene.
    /// </summary>
    public sealed class LevelController : Entity 
    {
        /// <summary>
        /// Static, so handlers attach once for every level controller rather than to a particular
        /// instance; MarkCharacterUsedFreeRun raises it whenever progression reports a free run.
        /// </summary>
        public static event Action OnFreeRunUse;

        /// <summary>
        /// Becomes true only on entry to PrePlaying and stays false throughout entity creation and
        /// initialisation.
        /// </summary>
        public bool                 m_initialised { get; private set; }

        /// <summary>
        /// Raised through SafeInvoke on entry to PrePlaying, immediately after m_initialised is set
        /// and the player has been respawned.
        /// </summary>
        public event Action OnLevelInitialised; 
        
        /// <summary>
        /// Transitions come from LevelControllerFSMDescriptor; the enter, update and exit handlers
        /// for each state are bound in the constructor.
        /// </summary>
        private FSM<LevelControllerFSMDescriptor> m_fsm;

        private LevelView m_levelView;

        private LevelManager m_levelManager;
        private PlayerFactory m_playerFactory;
        private LevelCameraController m_cameraController;
        private LevelUIController m_uiController;
        /// <summary>
        /// Null until SetupPlayer runs in the Initialising state, so GetPlayer and the health
        /// unsubscription in OnEntityDispose must tolerate null before that point.
        /// </summary>
        private PlayerController m_playerController;
        
        private LevelTimeService m_timeService;
        private LocationService m_locationService;
        private CollectibleService m_collectibleService;
        private NotificationService m_notificationService;
        private GothSceneService m_sceneService;
        private PauseService m_pauseService;
        private ObjectivesService m_objectivesService;
        private ProgressionService m_progressionService;
        private BankService m_bankService;
        private GothDialogService m_dialogService;
        private GothEnergyService m_energyService;
        private GothAudioService m_audioService;
        private AnalyticsService m_analyticsService;
        private AdsService m_adsService;
        private FirstEncounterService m_encounterService;
        private TutorialService m_tutorialService;
        private GothDataService m_gothDataService;
        private IAPService m_iapService;

        private int     m_zoneNumber;
        private int     m_levelNumber;
        /// <summary>
        /// Can change mid-level through OnCharacterSwitched; later retries, tooltips and free-run
        /// marking all read the current value.
        /// </summary>
        private PlayerType m_playerType;
        private LevelData m_levelData;

        private GothInputManager m_gothInputManager;

        /// <summary>
        /// Set by OnRetryFromFailed and OnQuitFromFailed and never cleared in this class, so once
        /// either has started a scene switch, both ignore further calls for the rest of this
        /// controller's life.
        /// </summary>
        private bool    m_transitioning;
        /// <summary>
        /// Handle of the music currently playing: the jingle from BoostSelection, then gameplay,
        /// revive-screen or death-ceremony music. Each new state stops the previous handle before
        /// replacing it, and the audio pause and resume handlers mute and unmute it.
        /// </summary>
        private AudioAdapter m_currentMusic;

        /// <summary>
        /// Decided once in the constructor; read by UpdatePrePlayingState to choose between the
        /// SelectBoost and Play actions.
        /// </summary>
        private bool m_useBoostSelection = false;
        
        /// <summary>
        /// Counts revives taken in this level; it is passed to GetReviveCost, so each death can
        /// price the next revive by how many came before.
        /// </summary>
        private int m_numRevives = 0;

        /// <summary>
        /// Guards InitialiseMetricsData so the analytics parameters are reset and seeded only once
        /// per controller.
        /// </summary>
        bool m_metricsInitialised = false;


        /// <summary>
        /// Gathers services, subscribes to audio pause and resume, loads the level's audio bank,
        /// decides boost selection, wires UI callbacks and starts the FSM; every subscription made
        /// here is undone in OnEntityDispose.
        /// </summary>
        public LevelController(  LocalDirector localDirector,
                                 int zoneNumber, 
                                 int levelNumber,
                                 LevelData levelData,
                                 LevelView levelView,   
                                 LevelCameraController cameraController, 
                                 LevelUIController uiController,
                                 PlayerType playerType) : base(localDirector)
        {
            m_initialised = false;

            m_zoneNumber = zoneNumber;
            m_levelNumber = levelNumber;
            m_levelData = levelData;

            m_levelView = levelView;

            m_cameraController = cameraController;
            m_uiController = uiController;
            m_playerType = playerType;

            // Per-level services come from the local director and app-wide ones from
            // GlobalDirector; the "as" casts give null if the registered service is not the Goth
            // subtype.
            m_timeService = localDirector.GetService<LevelTimeService>();
            m_collectibleService = localDirector.GetService<CollectibleService>();
            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;
            m_pauseService = localDirector.GetService<PauseService>();
            m_objectivesService = localDirector.GetService<ObjectivesService>();
            m_progressionService = GlobalDirector.Service<ProgressionService>();
            m_bankService = GlobalDirector.Service<BankService>();
            m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
            m_locationService = GlobalDirector.Service<LocationService>();
            
            // Points the highlight service at this level's camera, replacing whatever camera an
            // earlier scene registered.
            GlobalDirector.Service<ObjectHighlightService>().SetMainCamera(m_cameraController.Camera);
            
            m_energyService = GlobalDirector.Service<EnergyService>() as GothEnergyService;
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            m_audioService.OnAudioPaused += OnAudioPaused;
            m_audioService.OnAudioResume += OnAudioResumed;
            // Loads the bank named by the level data; OnEntityDispose unloads the same name.
            m_audioService.LoadAudioBank( m_levelData.m_audioBankName );
            m_adsService = GlobalDirector.Service<AdsService>();
            m_encounterService = GlobalDirector.Service<FirstEncounterService>();
            m_tutorialService = GlobalDirector.Service<TutorialService>();
            m_gothDataService = GlobalDirector.Service<GothDataService>();
            m_iapService = GlobalDirector.Service<IAPService>();

            m_playerFactory = localDirector.GetFactory<PlayerFactory>();
            // Loaded again in StartBoostSelectionState; here only the unlock levels are read.
            BoostDataLoader bsLoader = GlobalDirector.Service<MetadataService>().GetLoader<BoostData>() as BoostDataLoader;
            var allBoosts = bsLoader.GetAllItems();
            // The flag is overwritten on each pass and the loop stops at the first true, so the
            // result is true if any boost unlocks at this level or has an unlock level already
            // present in progression data. Example: boosts unlock at 3 and 7, the current level is
            // 5 and level 3 has progression data, so the first boost sets true and the loop ends.
            // With no match, or no boosts at all, the flag stays false.
            foreach (var boostData in allBoosts)
            {
                m_useBoostSelection = boostData.m_levelUnlocked == m_levelNumber ||
                    m_progressionService.ProgressionData.m_levelData.ContainsKey(boostData.m_levelUnlocked) == true;
                
                if (m_useBoostSelection)
                {
                    break;
                }
            }

            // Must run before InitialiseUICallbacks, which reads the death, failed, success and
            // boost sub-controllers of the UI controller.
            m_uiController.Initialise(localDirector);
            
            InitialiseUICallbacks();

            // Each binding takes an enter handler, then an optional update and an optional exit
            // handler; only PrePlaying has an update, and only BoostSelection and Playing have
            // exits.
            m_fsm = new FSM<LevelControllerFSMDescriptor>();
            m_fsm.AddStateBinding( LevelControllerFSMDescriptor.State.CreatingEntities, StartCreatingEntitiesState );
            m_fsm.AddStateBinding( LevelControllerFSMDescriptor.State.Initialising,     StartInitialisationState );
            m_fsm.AddStateBinding( LevelControllerFSMDescriptor.State.PrePlaying,       StartPrePlayingState, UpdatePrePlayingState );
            m_fsm.AddStateBinding( LevelControllerFSMDescriptor.State.BoostSelection,   StartBoostSelectionState, null, ExitBoostSelectionState );
            m_fsm.AddStateBinding( LevelControllerFSMDescriptor.State.Playing,          StartPlayingState, null, EndPlayingState );
            m_fsm.AddStateBinding( LevelControllerFSMDescriptor.State.Dead,             StartDeathState );
            m_fsm.AddStateBinding( LevelControllerFSMDescriptor.State.Reviving,         StartRevivedState );
            m_fsm.AddStateBinding( LevelControllerFSMDescriptor.State.LevelSuccess, StartSuccessState );
            m_fsm.AddStateBinding( LevelControllerFSMDescriptor.State.LevelFailed,      StartFailedState );
            
            // The machine begins in CreatingEntities; according to the descriptor, only the
            // Initialise action leads out of it.
            m_fsm.Start( LevelControllerFSMDescriptor.State.CreatingEntities );

            // Keeps m_playerType in step with the character selected in progression; removed first
            // in OnEntityDispose.
            m_progressionService.OnCharacterSwitched += OnCharacterSwitched;
        }

        /// <summary>
        /// Called each tick; among the bound states, only PrePlaying has per-update work, which is
        /// polling for the scene to become idle.
        /// </summary>
        public override void EntityUpdate()
        {
            m_fsm.UpdateFSM();
        }

        /// <summary>
        /// True only in Playing, so BoostSelection, Dead, Reviving and the end states all report
        /// false.
        /// </summary>
        public bool IsGameplayState()
        {
            return m_fsm.IsInState( LevelControllerFSMDescriptor.State.Playing );
        }

        /// <summary>
        /// Shows a skills tooltip the first time a character is used. The character is marked
        /// before the tooltip is pushed, and a player type outside the four cases is still marked
        /// but shows nothing.
        /// </summary>
        private void ShowCharacterInfoToolTip()
        {
            if ( !m_progressionService.IsCharacterBeingUsedMoreThanOnce( m_playerType ))
            {
                GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;

                m_progressionService.MarkCharacterBeingUsedMoreThanOnce( m_playerType );
                switch ( (m_playerType ) )
                {
                    case PlayerType.Mavis:
                        dialogService.PushToolTipDialog(new ToolTip{ body = "CharacterSkillsMavis", iconName = "jump_x2ToolTipIcon", autoDismiss = true} );
                        break;
                    case PlayerType.Hank:
                        dialogService.PushToolTipDialog(new ToolTip{ body = "CharacterSkillsHank", iconName = "handToolTipIcon", autoDismiss = true} );
                        break;
                    case PlayerType.Wendy:
                        dialogService.PushToolTipDialog(new ToolTip{ body = "CharacterSkillsWendy", iconName = "jump_x5ToolTipIcon", autoDismiss = true} );
                        break;
                    case PlayerType.Pedro:
                        dialogService.PushToolTipDialog(new ToolTip{ body = "CharacterSkillsPedro", iconName = "pedroAmoToolTipIcon", autoDismiss = true} );
                        break;
                }
            }
        }

        /// <summary>
        /// Despite the name, this pushes the wolf-pup tooltip itself when the level contents flag a
        /// unique collectible and returns true. When it returns false, nothing is pushed and
        /// _onToolTipDismissed is never invoked.
        /// </summary>
        private bool ShouldShowWolfPupToolTip( Action _onToolTipDismissed = null )
        {
            if ( m_progressionService.LevelContentsTable.GetData( m_levelNumber ).m_uniqueCollectible)
            {
                GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
                dialogService.PushToolTipDialog(new ToolTip{ 
                    body = "ToolTipFindWolfPupBody", 
                    iconName = "wolfPupIcon", 
                    autoDismiss = true,
                    onToolTipDismissed = _onToolTipDismissed } );
                return true;
            }

            return false;
        }
        /// <summary>
        /// The body parameter is the zone's last non-character level as text, and the tooltip
        /// dismisses itself after 7 seconds, then runs the supplied callback.
        /// </summary>
        private void ShowFindAllWolfPupsToolTip(Action _onToolTipDismissed = null)
        {
            GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
            int zoneLastLevel = m_progressionService.GetZoneLastNonCharacterLevel(m_zoneNumber);
            dialogService.PushToolTipDialog(new ToolTip{ 
            body = "ToolTipFindAllWolfPupsBody", 
            iconName = "wolfPupIcon", 
            autoDismiss = true,
            autoDismissDelay = 7.0f,
            onToolTipDismissed = _onToolTipDismissed,
            bodyParm = zoneLastLevel.ToString()} );
        }

        /// <summary>
        /// Reverses the constructor and state subscriptions and stops the FSM. The notification
        /// observers are removed here as well, so disposal while still in Playing leaves no handler
        /// bound to this controller.
        /// </summary>
        public override void OnEntityDispose()
        {
            m_progressionService.OnCharacterSwitched -= OnCharacterSwitched;
            (GlobalDirector.Service<BackButtonService>()).OnBackButtonPressed -= OnBackButtonPressed;
            m_fsm.Stop();

            // The player controller exists only once Initialising has run, so disposal before that
            // skips the health unsubscription.
            if (m_playerController != null && m_playerController.m_healthComponent != null)
            {
                m_playerController.m_healthComponent.OnHealthChanged -= OnHealthUpdate;
            }

            if ( m_notificationService != null )
            {
                m_notificationService.RemoveObserver( OnLevelSuccess );
                m_notificationService.RemoveObserver( OnPlayerKilled );
                m_notificationService =  null;
            }

            if (m_uiController != null)
            {
                if (m_uiController.BoostSelectionUIController != null)
                {
                    m_uiController.BoostSelectionUIController.OnPlayPressed -= OnPlayPressed;
                }
                m_uiController = null;
            }

            if ( m_audioService != null )
            {
                // The bank loaded in the constructor is unloaded here, and the pause and resume
                // handlers added there are removed.
                m_audioService.UnloadAudioBank(m_levelData.m_audioBankName);

                m_audioService.OnAudioPaused -= OnAudioPaused;
                m_audioService.OnAudioResume -= OnAudioResumed;
                m_audioService = null;
            }
        }

        /// <summary>
        /// Moves CreatingEntities to Initialising; the descriptor defines this action from no other
        /// state.
        /// </summary>
        public void Initialise()
        {
            m_fsm.ExecuteAction( LevelControllerFSMDescriptor.Action.Initialise );
        }

        /// <summary>
        /// Returns the level data's id string, which is separate from the numeric level returned by
        /// GetLevelNumber.
        /// </summary>
        public string GetLevelName()
        {
            return m_levelData.m_id;
        }

        public int GetLevelNumber()
        {
            return m_levelNumber;
        }

        public LevelCameraController GetCamera()
        {
            return m_cameraController;
        }

        public PlayerController GetPlayer()
        {
            return m_playerController;
        }

        #region Setup
        /// <summary>
        /// Resets the static mystery-box state so that the success, death and quit analytics only
        /// report mysteryBoxDiscovered if something sets it during this level. Entity creation runs
        /// as a coroutine on GlobalDirector and is passed this controller.
        /// </summary>
        private void StartCreatingEntitiesState()
        {
            MysteryBoxController.m_discoveredState = MysteryBoxController.DiscoveredState.NA;
            
            CorgiFactory factory = m_localDirector.GetFactory<CorgiFactory>();
            GlobalDirector.ExecuteCoroutine( factory.CreateCorgiEntities( m_localDirector, this, m_levelView.m_entityHolders , m_levelNumber, m_playerType ));
        }

        /// <summary>
        /// The order matters: LevelManager must be initialised before SetupPlayer adds the
        /// character, objectives must exist before InitialiseMetricsData reads them, and the input
        /// manager is only reachable once the player exists, while the late UI setup needs it. The
        /// closing Play action moves the machine to PrePlaying.
        /// </summary>
        private void StartInitialisationState()
        {
            
            m_levelManager = LevelManager.Instance;
            m_levelManager.Initialise();
            SetupPlayer();
            SetupServices();

            if ( !m_metricsInitialised )
            {
                InitialiseMetricsData();
            }


            // A direct cast, so this throws if the character's linked input manager is not a
            // GothInputManager.
            m_gothInputManager = (GothInputManager)m_playerController.m_character.LinkedInputManager;
            m_gothInputManager.Initialise(m_playerController.m_character);

            m_cameraController.Initialise( m_zoneNumber );
            m_uiController.InitialiseLate( m_localDirector, this, m_gothInputManager, m_levelData, m_playerType );
            

            m_fsm.ExecuteAction( LevelControllerFSMDescriptor.Action.Play );
        }

        private void SetupPlayer()
        {
            // Creates the player and registers its character with LevelManager, the pause service
            // and the health analytics, in that order.
            m_playerController = m_playerFactory.CreatePlayer( m_localDirector, m_playerType );

            m_levelManager.AddPlayer(m_playerController.m_character);

            m_pauseService.AddPausable( m_playerController, m_playerController.m_view.gameObject );
            // Feeds hpBalance in analytics on every health change; removed in OnEntityDispose.
            m_playerController.m_healthComponent.OnHealthChanged += OnHealthUpdate;
        }

        /// <summary>
        /// Adds an objective only when its level-data field is set or above zero, so a zero or
        /// negative target means that objective is absent; RefreshObjectiveAnalytics and
        /// InitialiseMetricsData later read whatever was added here.
        /// </summary>
        private void SetupServices()
        {
            ObjectivesService objectivesService = m_localDirector.GetService<ObjectivesService>();
            if ( m_levelData.m_objectiveEndLevel )
            {
                objectivesService.AddObjectiveEndLevel();
            }

            if ( m_levelData.m_objectiveCollect > 0 )
            {
                objectivesService.AddObjectiveCollect( m_levelData.m_objectiveCollect );
            }

            if ( m_levelData.m_objectiveScore > 0 )
            {
                objectivesService.AddObjectiveScore( m_levelData.m_objectiveScore );
            }

            if ( m_levelData.m_objectiveTime > 0 )
            {
                objectivesService.AddObjectiveTime( m_levelData.m_objectiveTime );
            }
        }

        /// <summary>
        /// PrePlaying respawns the player for the first time; StartPlayingState relies on this and
        /// skips its own respawn when it comes from here or from BoostSelection.
        /// </summary>
        private void StartPrePlayingState()
        {
            m_levelManager.SoloModeRespawn();
            m_initialised = true;
            OnLevelInitialised.SafeInvoke();
        }

        /// <summary>
        /// Runs every update while in PrePlaying and does nothing until the scene service reports
        /// Idle, then moves on in a single step, to boost selection or straight to play.
        /// </summary>
        private void UpdatePrePlayingState()
        {
            if ( m_sceneService.CurrentState == SceneService.State.Idle )
            {
                if ( m_useBoostSelection )
                {
                    m_fsm.ExecuteAction( LevelControllerFSMDescriptor.Action.SelectBoost );
                }
                else
                {
                    m_fsm.ExecuteAction( LevelControllerFSMDescriptor.Action.Play );
                }
            }
        }
        #endregion

        #region Boost Selection state

        /// <summary>
        /// Listens for tutorial boost refreshes only while this state lasts. It then walks every
        /// boost type except None, and for the first one unlocked at this level whose tutorial has
        /// not been encountered, triggers that tutorial and stops, so at most one tutorial starts.
        /// Finally it shows the boost UI and starts the jingle that StartPlayingState later stops.
        /// </summary>
        private void StartBoostSelectionState()
        {
            m_notificationService.AddObserver(GothNotifications.k_tutorialRefreshBoostUI, TutorialRefreshBoostUI);

            var bsLoader = GlobalDirector.Service<MetadataService>().GetLoader<BoostData>() as BoostDataLoader;
            Array all = Enum.GetValues(typeof(BoostType));
            foreach(BoostType type in all)
            {
                if (type == BoostType.None)
                {
                    continue;
                }
                
                // Every BoostType except None must have a loader entry under its enum name, because
                // the result is used without a null check.
                var bsData = bsLoader.GetItem(type.ToString());
                
                if (m_levelNumber == bsData.m_levelUnlocked && m_encounterService.IsEncountered(bsData.m_tutorialID) == false)
                {
                    m_tutorialService.TriggerTutorial(bsData.m_tutorialID);
                    break;
                }
            }
            m_uiController.TriggerBoostSelectionUI();
            m_currentMusic = m_audioService.Play2DSound( "LevelStartJingle", 0 );
        }

        #endregion

        /// <summary>
        /// Pairs with the AddObserver in StartBoostSelectionState, so refresh notifications stop
        /// once the machine leaves boost selection.
        /// </summary>
        private void ExitBoostSelectionState()
        {
            m_notificationService.RemoveObserver(TutorialRefreshBoostUI);
        }

        /// <summary>
        /// Entered from PrePlaying, BoostSelection, Reviving, Dead or LevelFailed. It runs on every
        /// entry, so after a revive the wolf-pup tooltips appear again whenever the level flag is
        /// set, while the character tooltip keeps to its own once-per-character check.
        /// </summary>
        private void StartPlayingState()
        {

            if (m_currentMusic != null)
            {
                m_currentMusic.Stop();
            }

            // Chains the tooltips: when the wolf-pup tooltip is shown, its dismissal shows the
            // find-all tooltip, whose dismissal then shows the character tooltip; otherwise the
            // character tooltip is shown at once.
            bool showedTooltip = ShouldShowWolfPupToolTip(() =>
            {
                ShowFindAllWolfPupsToolTip(ShowCharacterInfoToolTip);
            });

            if ( !showedTooltip )
            {
                ShowCharacterInfoToolTip();
            }
            
            // Clears anything left on the music channel before gameplay music starts and is stored
            // in m_currentMusic.
            m_audioService.StopChannel((int)AudioChannels.Music);

            m_currentMusic = m_audioService.Play2DSound( "GameplayMusic", 0 );

            // Active only during Playing; EndPlayingState removes both, so completion or death
            // notifications arriving in any other state fire no action.
            m_notificationService.AddObserver( GothNotifications.k_completedLevel, OnLevelSuccess );
            m_notificationService.AddObserver( GothNotifications.k_playerKilled, OnPlayerKilled );

            m_uiController.TriggerGameUI(false);
            m_timeService.Resume();

            // Respawns only when WasInState reports neither BoostSelection nor PrePlaying, which
            // covers returning from Reviving; the first entry already respawned in
            // StartPrePlayingState.
            if ( !m_fsm.WasInState( LevelControllerFSMDescriptor.State.BoostSelection ) 
                && !m_fsm.WasInState( LevelControllerFSMDescriptor.State.PrePlaying ) )
            {
                m_levelManager.SoloModeRespawn();
                m_notificationService.PostNotification( GothNotifications.k_playerRevived );
            }

            m_analyticsService.LogParameter("hpBalance", m_playerController.m_healthComponent.CurrentHealth);
            
            m_analyticsService.LogEvent("missionStarted", null, false);

            // Updated on every entry into Playing, including returns after a revive.
            m_progressionService.ProgressionData.m_lastEnteredLevel = m_levelNumber;

            // Also runs on every entry, so the free-run event can fire again after each revive.
            MarkCharacterUsedFreeRun();

        }

        /// <summary>
        /// Maps the level-completed notification to the CompletedLevel action, whose only
        /// transition is Playing to LevelSuccess.
        /// </summary>
        private void OnLevelSuccess( Notification notification )
        {
            m_fsm.ExecuteAction( LevelControllerFSMDescriptor.Action.CompletedLevel );
        }

        /// <summary>
        /// Maps the player-killed notification to Death, whose only transition is Playing to Dead.
        /// </summary>
        private void OnPlayerKilled( Notification notification )
        {
            m_fsm.ExecuteAction( LevelControllerFSMDescriptor.Action.Death );
        }

        /// <summary>
        /// Exit handler for Playing: it stops the level timer, so time spent in death or success
        /// screens is not counted.
        /// </summary>
        private void EndPlayingState()
        {
            m_timeService.Pause();
            
            m_notificationService.RemoveObserver( OnLevelSuccess );
            m_notificationService.RemoveObserver( OnPlayerKilled );
        }

        /// <summary>
        /// The callback gives the camera target's screen position as fractions of the screen size.
        /// For example, a point at (540, 960) on a 1080 by 1920 screen gives (0.5, 0.5); the
        /// Vector3 built here is narrowed to a Vector2, dropping its zero z.
        /// </summary>
        private void StartSuccessState()
        {
            m_uiController.TriggerSuccessUI( m_localDirector, m_levelNumber, () => 
            {
                Vector2 screenSpace = m_cameraController.Camera.WorldToScreenPoint( m_cameraController.Target.position );
                Vector2 scaled = new Vector3( screenSpace.x / Screen.width, screenSpace.y / Screen.height );
                return scaled;
            } );

            // Progression is updated with the final objectives before the achievement event reads
            // the level account and before rewards are applied.
            m_progressionService.UpdateLevelProgression( m_localDirector, m_levelNumber, m_objectivesService.GetObjectives() );
            
            LogAchievementEvent();

            m_collectibleService.ApplyRewards();

            JsonDictionary parameters = new JsonDictionary();
            // HIDDEN is logged as 0 and any other non-NA state as 1; with NA the key is left out
            // entirely.
            if (MysteryBoxController.m_discoveredState != MysteryBoxController.DiscoveredState.NA)
            {
                parameters.Add("mysteryBoxDiscovered", MysteryBoxController.m_discoveredState == 
                                                      MysteryBoxController.DiscoveredState.HIDDEN ? 0 : 1);
            }
            m_analyticsService.LogEvent("missionCompleted", parameters);
        }

        /// <summary>
        /// Dead is only reachable from Playing, which assigns m_currentMusic just before, so the
        /// music is stopped here without a null check.
        /// </summary>
        private void StartDeathState()
        {
            RefreshObjectiveAnalytics();
            
            m_currentMusic.Stop();
            m_currentMusic = m_audioService.Play2DSound( "ReviveScreenMusic", 0 );

            // A revive is free when the level lies before the first level with rewarded-video
            // revives and has no progression entry yet. Example: if that first level is 5, an
            // unplayed level 3 costs 0, while a level 3 already in progression costs
            // GetReviveCost(m_numRevives).
            bool isFree = false;
            if ( m_levelNumber < ReviveConfig.GetIndexOfFirstLevelWithRv() &&
                !m_progressionService.ProgressionData.m_levelData.ContainsKey( m_levelNumber ))
            {
                isFree = true;
            }
            int reviveCost = isFree ? 0 : m_gothDataService.GetReviveCost( m_numRevives );

            JsonDictionary parameters = new JsonDictionary();
            if (MysteryBoxController.m_discoveredState != MysteryBoxController.DiscoveredState.NA)
            {
                parameters.Add("mysteryBoxDiscovered", MysteryBoxController.m_discoveredState == 
                                                       MysteryBoxController.DiscoveredState.HIDDEN ? 0 : 1);
            }
            m_analyticsService.LogParameter("reviveCost", reviveCost);
            
            m_analyticsService.LogEvent("missionFailed", parameters);

            // On a character level during a free run there is no revive offer; the player leaves
            // straight to level select through OnQuitFromFailed.
            Action showDeathUI = () =>
            {
                if ( m_progressionService.IsCharacterLevel(m_levelNumber) &&
                     m_progressionService.IsFreeRun() ) {
                    OnQuitFromFailed();
                 }
                else {
                    m_uiController.TriggerDeathUI( reviveCost );
                }
            };

            // When the interstitial is due, the death UI is deferred to the location callback;
            // otherwise it is shown at once.
            if ( InterstitialConfig.ShouldShowInterstitialOnFail( m_levelNumber ))
            {
                m_locationService.TryShowLocation( InterstitialLocation.FAIL, showDeathUI );
            }
            else
            {
                showDeathUI.Invoke();
            }
        }

        /// <summary>
        /// Reached when the death UI's continue calls OnDeathRetry. The camera pans to the current
        /// checkpoint and, once the pan finishes, Play returns the machine to Playing, which
        /// respawns the player; only after that is the camera retargeted to the player.
        /// </summary>
        private void StartRevivedState()
        {
            m_analyticsService.LogParameter("missionStartedType","revived");
            Action revive = () =>
            {
                Vector3 currentCheckPointPos = LevelManager.Instance.GetCurrentCheckpoint().transform.position;
            
                m_audioService.Play2DSound( "ReviveRewind", 0 );
                m_cameraController.FocusOnPosition( currentCheckPointPos, () => 
                {
                    m_fsm.ExecuteAction( LevelControllerFSMDescriptor.Action.Play );
                    m_cameraController.SetCharacterTarget( LevelManager.Instance.Player );
                });
            };

            // Below the first rewarded-video level, a RETRY location is offered before the rewind
            // starts.
            if ( m_levelNumber < ReviveConfig.GetIndexOfFirstLevelWithRv()) {
                m_locationService.TryShowLocation( InterstitialLocation.RETRY, () => revive.Invoke());
            }
            else {
                revive.Invoke();
            }
        }
        

        /// <summary>
        /// Reached by Quit from Dead. CanPlayLevel is called only for its isFreeLevel output; its
        /// return value is not used here.
        /// </summary>
        private void StartFailedState()
        {
            m_currentMusic.Stop();
            m_currentMusic = m_audioService.Play2DSound( "DeathCeremonyMusic", 0 );

            bool isFreeLevel;
            m_energyService.CanPlayLevel( m_levelNumber, out isFreeLevel );

            m_uiController.TriggerFailedUI( m_playerType, m_playerController, isFreeLevel );
        }

        /// <summary>
        /// Called from the constructor after the UI controller is initialised. The boost selection
        /// sub-controller may be absent, which is why it alone is null-checked here and in
        /// OnEntityDispose.
        /// </summary>
        private void InitialiseUICallbacks()
        {
            m_uiController.DeathUIController.OnContinue += OnDeathRetry;
            m_uiController.DeathUIController.OnQuit += OnDeathQuit;
            
            m_uiController.FailedUIController.OnRetry += OnRetryFromFailed;
            m_uiController.FailedUIController.OnQuit += OnQuitFromFailed;
            
            m_uiController.SuccessUIController.OnLevelRetry += OnSuccessRetry;
            m_uiController.SuccessUIController.OnLevelQuit += OnSuccessQuit;
            
            (GlobalDirector.Service<BackButtonService>()).OnBackButtonPressed += OnBackButtonPressed;

            if (m_uiController.BoostSelectionUIController != null)
            {
                m_uiController.BoostSelectionUIController.OnPlayPressed += OnPlayPressed;
            }
        }

        /// <summary>
        /// For each selected boost, spends one unit of that boost's currency and creates the boost
        /// object; a boost with a zero balance only logs an error. The activation sound plays once
        /// if any boost was applied, and Play is fired even when none was, so the level always
        /// proceeds.
        /// </summary>
        private void OnPlayPressed( List<BoostType> selectedBoosts )
        {
            bool boostApplied = false;
            foreach ( BoostType boost in selectedBoosts )
            {
                BankAccount bank = m_bankService.GetAccount("DefaultPlayerBank");
                if ( bank.GetBalance( boost.ToString() ) == 0 )
	            {
                    Debug.LogError("Trying to apply boost with no currency of boost remaining");
    		    }
                else
                {
                    bank.Withdraw( boost.ToString(), 1 );

                    BoostFactory boostFactory = m_localDirector.GetFactory<BoostFactory>();
                    boostApplied = true;

                    Camera camera = null;
                    // Only the Seeker boost receives the gameplay camera; the others get null.
                    if ( boost == BoostType.Seeker )
                    {
                        camera = m_cameraController.Camera;
                    }

                    GameObject boostObject = boostFactory.CreateBoost( m_localDirector, this, boost, camera );
                    // Called once per applied boost, each time with the newly created object.
                    m_playerController.SetBoostObject( boostObject );
                }
            }

            if ( boostApplied ) 
            {
                string audioName = "PowerUpActivate";
                m_audioService.Play2DSound( audioName, 0 );
            }

            m_fsm.ExecuteAction( LevelControllerFSMDescriptor.Action.Play );
        }

        /// <summary>
        /// Both dialog handlers are removed first, so the dialog's other choice cannot also act.
        /// The retry only happens if the purchase succeeded; otherwise BuyEnergyWithPremiumCurrency
        /// has already opened the store.
        /// </summary>
        private void OnPurchaseEnergyConfirmed( OutOfEnergyDialog dialog )
        {
            dialog.OnPurchaseConfirmed -= OnPurchaseEnergyConfirmed;
            dialog.OnWatchAdConfirmed -= OnWatchAdForEnergyConfirmed;
            
            m_dialogService.DismissDisplayedDialogs();
            
            if ( BuyEnergyWithPremiumCurrency() ) 
            {
                OnRetryFromFailed();
            }   
        }

        /// <summary>
        /// After the ad, OnAdForEnergyClosed deposits one energy on success, and the retry then
        /// checks CanPlayLevel again with that balance.
        /// </summary>
        private void OnWatchAdForEnergyConfirmed( OutOfEnergyDialog dialog )
        {
            dialog.OnPurchaseConfirmed -= OnPurchaseEnergyConfirmed;
            dialog.OnWatchAdConfirmed -= OnWatchAdForEnergyConfirmed;
            m_dialogService.DismissDisplayedDialogs();
            BuyEnergyWithRv( (isSuccess) =>
            {
                OnAdForEnergyClosed( isSuccess );
                
                if ( isSuccess )
                {
                    OnRetryFromFailed();
                }
            } );
        }
        
        /// <summary>
        /// Same as the failed-screen purchase path, but the retry goes through
        /// OnRetryFromPauseScreen and the pause-screen handler pair is removed.
        /// </summary>
        private void OnPurchaseEnergyFromPauseScreenConfirmed( OutOfEnergyDialog dialog )
        {
            dialog.OnPurchaseConfirmed -= OnPurchaseEnergyFromPauseScreenConfirmed;
            dialog.OnWatchAdConfirmed -= OnWatchAdForEnergyFromPauseScreenConfirmed;
            
            m_dialogService.DismissDisplayedDialogs();
            
            if ( BuyEnergyWithPremiumCurrency() ) 
            {
                OnRetryFromPauseScreen();
            }   
        }

        /// <summary>
        /// Same as the failed-screen ad path, but it unbinds the pause-screen pair and retries
        /// through OnRetryFromPauseScreen.
        /// </summary>
        private void OnWatchAdForEnergyFromPauseScreenConfirmed( OutOfEnergyDialog dialog )
        {
            dialog.OnPurchaseConfirmed -= OnPurchaseEnergyFromPauseScreenConfirmed;
            dialog.OnWatchAdConfirmed -= OnWatchAdForEnergyFromPauseScreenConfirmed;
            m_dialogService.DismissDisplayedDialogs();
            BuyEnergyWithRv( (isSuccess) =>
            {
                OnAdForEnergyClosed( isSuccess );
                
                if ( isSuccess )
                {
                    OnRetryFromPauseScreen();
                }
            } );
        }

        /// <summary>
        /// On success, adds one Energy to the default player bank with a refill sound; on failure,
        /// shows a localised connection-unavailable dialog and grants nothing.
        /// </summary>
        private void OnAdForEnergyClosed( bool success )
        {
            m_dialogService.DismissDisplayedDialogs();
            if ( success )
            {
                m_audioService.Play2DSound( "RefillStamina", 0 );
                m_bankService.Deposit( "Energy", 1, "DefaultPlayerBank" );
            }
            else
            {
                LocalisationService service = GlobalDirector.Service<LocalisationService>();
                string title = service.GetLocalisedText("Game", "ConnectionUnavailableTitle");
                string body = service.GetLocalisedText("Game", "ConnectionUnavailableBody");
                GothDialogService dialog = GlobalDirector.Service<DialogService>() as GothDialogService;
                dialog.PushSingleButtonDialog(title, body, null, null);
            }
        }

        /// <summary>
        /// Returns true only after spending the premium cost and adding 5 Energy. Example: with a
        /// cost of 20 and a balance of 50, the balance drops to 30 and energy rises by 5. When the
        /// balance can't cover the cost, it opens the premium store and returns false without
        /// spending.
        /// </summary>
        private bool BuyEnergyWithPremiumCurrency()
        {
            BankAccount bank = m_bankService.GetAccount( "DefaultPlayerBank" );

            int cost = m_gothDataService.GetEnergyCost();
            if ( !bank.CanAfford( "Premium", cost ) )
            {
                m_analyticsService.LogParameter("buttonSource","outOfGems");
                m_iapService.ShowStore(IAPType.Premium);
                return false;
            }

            bank.Withdraw( "Premium", cost );
            m_audioService.Play2DSound( "PremiumCurrency", 0 );
            bank.Deposit( "Energy", 5 );
            m_audioService.Play2DSound( "RefillStamina", 0 );
            return true;
        }

        /// <summary>
        /// The analytics parameters are set before the uiInteraction event, which carries
        /// rvImpression 1 and the location "popupRefillStamina_watchAd"; the caller's callback
        /// receives the ad's success flag.
        /// </summary>
        private void BuyEnergyWithRv( Action<bool> callback )
        {
            m_analyticsService.LogParameter("rvOrigin","outOfEnergy");
            m_analyticsService.LogParameter("rvType","rvStamina");

            JsonDictionary parameters = new JsonDictionary();
            parameters.Add("rvImpression", 1);
            
            m_analyticsService.LogParameter("UIAction","click");
            
            string UIName = "watchAd";
            
            m_analyticsService.LogParameter("UIName", UIName);
            
            // Produces "popupRefillStamina_watchAd".
            string UILocation = string.Format("{0}_{1}", "popupRefillStamina", UIName);
            m_analyticsService.LogParameter("UILocation", UILocation);
            
            m_analyticsService.LogParameter("UIType","button");
            
            m_analyticsService.LogEvent("uiInteraction", parameters);
            
            m_adsService.ShowRewardedAd( AdsService.AdType.RefillStamina, callback );
        }

        /// <summary>
        /// Public entry for retrying from the pause screen. Without enough energy, it opens the
        /// out-of-energy dialog bound to the pause-screen handlers; otherwise it reloads the Level
        /// scene, optionally after a RETRY interstitial. Unlike the failed-screen path, there is no
        /// m_transitioning guard and no energy ceremony.
        /// </summary>
        public void OnRetryFromPauseScreen()
        {
            bool isFreeLevel;
            if ( !m_energyService.CanPlayLevel( m_levelNumber, out isFreeLevel ) )
            {
                OutOfEnergyDialog dialog = m_dialogService.PushOutOfEnergyDialog();
                dialog.OnPurchaseConfirmed += OnPurchaseEnergyFromPauseScreenConfirmed;
                dialog.OnWatchAdConfirmed += OnWatchAdForEnergyFromPauseScreenConfirmed;
            }
            else
            {
                Action switchScene = () =>
                {
                    // Energy is spent only when the level is not free, energy is not infinite and
                    // the level's config requires energy; all three must hold.
                    if ( !isFreeLevel && !m_energyService.IsInfinite() && EnergyConfig.DoesLevelRequireEnergy( m_levelNumber ) ) 
                    {
                        m_bankService.Withdraw( "Energy", 1, "DefaultPlayerBank" );
                    }

                    m_sceneService.SwitchToScene( "Level", () =>
                    {
                        // The new scene's local director is initialised with this controller's
                        // zone, level and current player type, so a character switched mid-level
                        // carries into the retry.
                        LevelLocalDirector locDir = GameObject.FindObjectOfType<LevelLocalDirector>();
                        locDir.Initialise( m_zoneNumber, m_levelNumber, m_playerType ); 
                    }, true, true );
                };

                if ( InterstitialConfig.ShouldShowInterstitialOnRetry() )
                {
                    m_locationService.TryShowLocation( InterstitialLocation.RETRY, switchScene );
                }
                else
                {
                    switchScene.Invoke();
                }
            }
        }
        
        private void OnRetryFromFailed()
        {
            //delay to prevent multiple triggers when clicking on the button multiple times
            if (m_transitioning)
            {
                return;
            }

            bool isFreeLevel;
            if ( m_energyService.CanPlayLevel( m_levelNumber, out isFreeLevel ) )
            {
                m_transitioning = true;

                Action switchScene = () =>
                {
                    // A free level reloads immediately, with no energy spent and no ceremony.
                    if ( isFreeLevel )
                    {
                        m_sceneService.SwitchToScene( "Level", () =>
                        {
                            LevelLocalDirector locDir = GameObject.FindObjectOfType<LevelLocalDirector>();
                            locDir.Initialise( m_zoneNumber, m_levelNumber, m_playerType ); 
                        }, true, true );
                    }
                    else {
                        Action loadLevel = () =>
                        {
                            m_sceneService.SwitchToScene( "Level", () =>
                            {
                                LevelLocalDirector locDir = GameObject.FindObjectOfType<LevelLocalDirector>();
                                locDir.Initialise( m_zoneNumber, m_levelNumber, m_playerType ); 
                            }, true, true );
                        };

                        // When energy is spent, the scene switch waits for the failed UI's
                        // energy-use ceremony to finish; otherwise the level loads directly.
                        if ( !m_energyService.IsInfinite() && EnergyConfig.DoesLevelRequireEnergy( m_levelNumber )) 
                        {
                            m_bankService.Withdraw( "Energy", 1, "DefaultPlayerBank" );
                            m_uiController.FailedUIController.TriggerEnergyUseCeremony( () => loadLevel() );
                        }
                        else {
                            loadLevel();
                        }
                    }
                };

                // The interstitial choice wraps the whole switch, so any energy withdrawal happens
                // only after the RETRY location closes.
                if ( InterstitialConfig.ShouldShowInterstitialOnRetry() )
                {
                    m_locationService.TryShowLocation( InterstitialLocation.RETRY, switchScene );
                }
                else
                {
                    switchScene.Invoke();
                }
            }
            else
            {
                OutOfEnergyDialog dialog = m_dialogService.PushOutOfEnergyDialog();
                dialog.OnPurchaseConfirmed += OnPurchaseEnergyConfirmed;
                dialog.OnWatchAdConfirmed += OnWatchAdForEnergyConfirmed;
            }
        }
        
        /// <summary>
        /// Shared exit to level select, used by the failed UI's quit button, by the death UI in a
        /// free run and by OnDeathQuit while in Playing. The location string is set before the
        /// switch, and the callback tells the level-select director the player came from a level.
        /// </summary>
        private void OnQuitFromFailed()
        {
            //delay to prevent multiple triggers when clicking on the button multiple times
            if (m_transitioning)
            {
                return;
            }
            
            m_transitioning = true;
            m_sceneService.SetLocationString( "interstitial" );
            m_sceneService.SwitchToScene( "LevelSelect", () =>
            {
                LevelSelectLocalDirector locDir = GameObject.FindObjectOfType<LevelSelectLocalDirector>();
                locDir.SetEnteringFromLevel();
            }, false, true );
        }

        /// <summary>
        /// Overwrites the objective targets from InitialiseMetricsData with what is still missing.
        /// Example: a score target of 1000 with 700 in the level account gives 300, and a time
        /// limit of 90 with 95.6 elapsed gives FloorToInt(5.6), which is 5; a completed objective
        /// gives 0. The end-level objective is skipped, and any objective after the second reuses
        /// the objectiveTwo keys.
        /// </summary>
        private void RefreshObjectiveAnalytics()
        {
            BankAccount bank = GlobalDirector.Service<BankService>().GetAccount( "LevelAccount" );
            int currentScore = bank.GetBalance( "Score" );
            int currentCollectibles = bank.GetBalance("ShrunkenHead");
            float currentTime = m_localDirector.GetService<LevelTimeService>().GetCurrentTime();
            AnalyticsService analyticsService = GlobalDirector.Service<AnalyticsService>();

            bool first = true;
            List<ISubObjective> objectives = m_objectivesService.GetObjectives();
            foreach ( ISubObjective obj in objectives )
            {
                if ( obj is SubObjectiveEndLevel )
                {
                    continue;
                }

                if ( obj is SubObjectiveScore ) 
                {
                    SubObjectiveScore subObj = (SubObjectiveScore)obj;
                    int missingPoints = subObj.IsCompleted() ? 0 : subObj.TargetScore - currentScore;
                    if ( first )
                    {
                        first = false;
                        analyticsService.LogParameter("objectiveOne","Score");
                        analyticsService.LogParameter("objectiveOneTarget",missingPoints);
                    }
                    else
                    {
                        analyticsService.LogParameter("objectiveTwo","Score");
                        analyticsService.LogParameter("objectiveTwoTarget",missingPoints);
                    }
                }
                else if ( obj is SubObjectiveCollect )
                {
                    SubObjectiveCollect subObj = (SubObjectiveCollect)obj;
                    int missingPoints = subObj.IsCompleted() ? 0 : subObj.Target - currentCollectibles;
                    if ( first )
                    {
                        first = false;
                        analyticsService.LogParameter("objectiveOne","Heads");
                        analyticsService.LogParameter("objectiveOneTarget",missingPoints);
                    }
                    else
                    {
                        analyticsService.LogParameter("objectiveTwo","Heads");
                        analyticsService.LogParameter("objectiveTwoTarget",missingPoints);
                    }
                }
                else if ( obj is SubObjectiveTime )
                {
                    SubObjectiveTime subObj = (SubObjectiveTime)obj;
                    int timeDiff = subObj.IsCompleted() ? 0 : Mathf.FloorToInt(currentTime - subObj.MaxTime);
                    
                    if ( first )
                    {
                        first = false;
                        analyticsService.LogParameter("objectiveOne","Time");
                        analyticsService.LogParameter("objectiveOneTarget",timeDiff);
                    }
                    else
                    {
                        analyticsService.LogParameter("objectiveTwo","Time");
                        analyticsService.LogParameter("objectiveTwoTarget",timeDiff);
                    }
                }
            }
        }

        /// <summary>
        /// Public: refreshes the objective analytics and logs missionAbandoned; it changes neither
        /// the FSM state nor the scene.
        /// </summary>
        public void OnQuitRequested()
        {
            RefreshObjectiveAnalytics();
            
            JsonDictionary parameters = new JsonDictionary();
            if (MysteryBoxController.m_discoveredState != MysteryBoxController.DiscoveredState.NA)
            {
                parameters.Add("mysteryBoxDiscovered", MysteryBoxController.m_discoveredState == 
                                                       MysteryBoxController.DiscoveredState.HIDDEN ? 0 : 1);
            }
            AnalyticsService service = GlobalDirector.Service<AnalyticsService>();
            service.LogEvent("missionAbandoned", parameters);
        }

        /// <summary>
        /// Leaves for level select after the POST_LEVEL location closes; this path has no
        /// m_transitioning guard.
        /// </summary>
        private void OnSuccessQuit()
        {   
            m_locationService.TryShowLocation( InterstitialLocation.POST_LEVEL, () =>
            {
                m_sceneService.SwitchToScene( "LevelSelect", () =>
                {
                    LevelSelectLocalDirector locDir = GameObject.FindObjectOfType<LevelSelectLocalDirector>();
                    locDir.SetEnteringFromLevel();
                }, false, true );
            } );
        }

        private void OnSuccessRetry()
        {
            Debug.LogWarning("TODO: Retry level");
        }

        /// <summary>
        /// The count goes up before the revive, so the next death prices the revive one step
        /// higher; the first death uses GetReviveCost(0), the one after a revive uses
        /// GetReviveCost(1).
        /// </summary>
        private void OnDeathRetry()
        {
            m_numRevives++;

            m_fsm.ExecuteAction( LevelControllerFSMDescriptor.Action.Revive );
        }

        private void OnDeathQuit()
        {
            // While still in Playing, the player leaves directly to level select; otherwise Quit
            // moves Dead to LevelFailed.
            Action quitAction = () =>
            {
                if ( m_fsm.IsInState( LevelControllerFSMDescriptor.State.Playing ) ) {
                    OnQuitFromFailed();
                } else {
                    m_fsm.ExecuteAction( LevelControllerFSMDescriptor.Action.Quit );
                }
            };

            if ( !InterstitialConfig.ShouldShowInterstitialOnFail( m_levelNumber ) ) {
                m_locationService.TryShowLocation( InterstitialLocation.FAIL, quitAction );
            }
            else {
                quitAction.Invoke();
            }

            
        }

        /// <summary>
        /// The null check covers pauses that arrive before any music has been started in
        /// BoostSelection or Playing.
        /// </summary>
        private void OnAudioPaused()
        {
            if ( m_currentMusic != null ) 
            {
                m_currentMusic.Mute();
            }

        }

        /// <summary>
        /// Mirrors OnAudioPaused for the same handle; music started while audio was paused is not
        /// muted by this path.
        /// </summary>
        private void OnAudioResumed()
        {
            if ( m_currentMusic != null )
            {
                m_currentMusic.Unmute();
            }
        }

        //analytics
        private void InitialiseMetricsData()
        {
            // Clears parameters left from earlier sessions before seeding this level's defaults,
            // which the later analytics events then carry.
            m_analyticsService.ResetParameters();

            m_analyticsService.LogParameter( "boostSelected", "NA");
            m_analyticsService.LogParameter( "isTutorial", m_levelData.m_tutorialLevel );
            
            m_analyticsService.LogParameter( "reviveType", "NULL" );
            m_analyticsService.LogParameter( "reviveCost", 0 );
            m_analyticsService.LogParameter( "projectilesUsed", 0 );
            m_analyticsService.LogParameter( "projectilesCollected", 0 );
            m_analyticsService.LogParameter( "keyAvailable", 0 );
            m_analyticsService.LogParameter( "checkPointID", 1 );
            m_analyticsService.LogParameter( "userLevel", m_progressionService.ProgressionData.m_userLevel );
            
            // "regular" when the level's contents allow all player types, otherwise "bonus".
            PlayerType playerType = m_progressionService.LevelContentsTable.GetData( m_levelNumber ).m_playerType;
            string missionType = playerType == PlayerType.All ? "regular" : "bonus";
            m_analyticsService.LogParameter( "missionType", missionType );
            m_analyticsService.LogParameter( "missionStartedType","new");
            
            m_analyticsService.LogParameter( "missionID", AnalyticsUtils.ConstructMissionID( m_zoneNumber, m_levelNumber ) ); //1 per level
            m_analyticsService.LogParameter( "missionName", AnalyticsUtils.ConstructMissionName( m_zoneNumber, m_levelNumber ) );
            m_analyticsService.LogParameter( "locationSource", AnalyticsUtils.ConstructMissionName( m_zoneNumber, m_levelNumber ) );
            

            // Seeds the objective keys with the full targets; RefreshObjectiveAnalytics later
            // replaces them with remaining amounts. As there, the end-level objective is skipped
            // and a third objective would overwrite the objectiveTwo keys.
            List<ISubObjective> objectives = m_objectivesService.GetObjectives();
            bool first = true;
            foreach ( ISubObjective obj in objectives )
            {
                if ( obj is SubObjectiveEndLevel )
                {
                    continue;
                }
                
                if ( obj is SubObjectiveScore ) 
                {
                    SubObjectiveScore subObj = (SubObjectiveScore)obj;
                    if ( first )
                    {
                        first = false;
                        m_analyticsService.LogParameter( "objectiveOne", "Score" );
                        m_analyticsService.LogParameter( "objectiveOneTarget", subObj.TargetScore );
                    }
                    else
                    {
                        m_analyticsService.LogParameter( "objectiveTwo", "Score" );
                        m_analyticsService.LogParameter( "objectiveTwoTarget", subObj.TargetScore );
                    }
                    
                }
                else if ( obj is SubObjectiveCollect )
                {
                    SubObjectiveCollect subObj = (SubObjectiveCollect)obj;
                    if ( first )
                    {
                        first = false;
                        m_analyticsService.LogParameter( "objectiveOne", "Heads" );
                        m_analyticsService.LogParameter( "objectiveOneTarget", subObj.Target );
                    }
                    else
                    {
                        m_analyticsService.LogParameter( "objectiveTwo", "Heads" );
                        m_analyticsService.LogParameter( "objectiveTwoTarget", subObj.Target );
                    }
                }
                else if ( obj is SubObjectiveTime )
                {
                    SubObjectiveTime subObj = (SubObjectiveTime)obj;
                    if ( first )
                    {
                        first = false;
                        m_analyticsService.LogParameter( "objectiveOne", "Time" );
                        m_analyticsService.LogParameter( "objectiveOneTarget", subObj.MaxTime );
                    }
                    else
                    {
                        m_analyticsService.LogParameter( "objectiveTwo", "Time" );
                        m_analyticsService.LogParameter( "objectiveTwoTarget", subObj.MaxTime );
                    }
                }
            }

            // Set after every parameter is logged, so a later Initialising entry would skip the
            // reset.
            m_metricsInitialised = true;
        }

        /// <summary>
        /// Keeps hpBalance current after each health change; StartPlayingState also logs it on
        /// every entry.
        /// </summary>
        private void OnHealthUpdate( int health )
        {
            m_analyticsService.LogParameter( "hpBalance", health );
        }
        
        /// <summary>
        /// Reads the boost type stored under "SelectBoost" in the notification data and forwards it
        /// to the boost UI; observed only while in BoostSelection.
        /// </summary>
        private void TutorialRefreshBoostUI(Notification notification)
        {
            BoostType boost = JsonWrapper.AsEnum< BoostType>( notification.m_data["SelectBoost"] );
            
            m_uiController.BoostSelectionUIController.TutorialRefreshBoostUI( boost );
        }

        /// <summary>
        /// Builds the missionCompleted achievement from the level account: three currency balances,
        /// the wolf-pup count under a zone-specific name and a star count. The star count is the
        /// number of completed objectives, end-level included. Example: in zone 2 with 1 pup and 2
        /// of 3 objectives met, the items are "wolfPupZn2" with 1 and "stars" with 2.
        /// </summary>
        private void LogAchievementEvent()
        {
            BankAccount account = m_bankService.GetAccount( "LevelAccount" );

            List<object> itemsList = new List<object>();
            List<object> currenciesList = new List<object>();
            currenciesList.Add( AnalyticsUtils.CreateVirtualCurrencyItem( "key", "PREMIUM_GRIND", account.GetBalance("LootBoxKey") ) );
            currenciesList.Add( AnalyticsUtils.CreateVirtualCurrencyItem( "softcurrency", "GRIND", account.GetBalance("Grind") ) );
            currenciesList.Add( AnalyticsUtils.CreateVirtualCurrencyItem( "hardcurrency", "PREMIUM", account.GetBalance("Premium") ) );

            int collectiblesInThisLevel = account.GetBalance( "WolfPup" );

            string wolfpupName = "wolfPup";
            wolfpupName += "Zn" + m_zoneNumber;
            itemsList.Add( AnalyticsUtils.CreateTransactionItem(wolfpupName, "wolfPup", collectiblesInThisLevel ) );
            
            // The same variable is reused here to count completed objectives for the stars item.
            collectiblesInThisLevel = 0;
            List<ISubObjective> objectives = m_objectivesService.GetObjectives();
            foreach (var objective in objectives)
            {
                if (objective.IsCompleted())
                {
                    collectiblesInThisLevel ++;
                }
            }

            itemsList.Add( AnalyticsUtils.CreateTransactionItem("stars", "stars", collectiblesInThisLevel ) );

            JsonDictionary reward = new JsonDictionary
            {
                { "rewardName", "missionCompleted" },
                {
                    "rewardProducts", new JsonDictionary {
                        { "items", itemsList },
                        { "virtualCurrencies", currenciesList }
                    }
                }
            };

            JsonDictionary eventData = new JsonDictionary
            {
                { "reward", reward }
            };

            m_analyticsService.LogParameter("achievementID", "missionCompleted");
            m_analyticsService.LogParameter("achievementName", "missionCompleted");
            m_analyticsService.LogParameter("impressionTrigger", "uncontrolled");

            m_analyticsService.LogEvent("achievement", eventData );
        }
        
        
        /// <summary>
        /// Ignored while a scene transition is running or the death UI is visible; otherwise it
        /// toggles the pause UI. Subscribed in InitialiseUICallbacks and removed in
        /// OnEntityDispose.
        /// </summary>
        private void OnBackButtonPressed()
        {
            if (m_sceneService.IsTransitioning())
            {
                return;
            }
            
            if ( m_uiController.DeathUIController.gameObject.activeSelf )
            {
                return;
            }
            
            m_uiController.TogglePauseUI();
        }
        
        private void OnCharacterSwitched()
        {
            // Reads the selection from the global progression service, which is the same instance
            // held in m_progressionService.
            m_playerType = GlobalDirector.Service<ProgressionService>().ProgressionData.m_selectedPlayerType;
        }

        /// <summary>
        /// Called on every entry into Playing; it records the current character and zone with
        /// progression, then raises the static event if progression reports a free run.
        /// </summary>
        public void MarkCharacterUsedFreeRun()
        {
            m_progressionService.MarkCharacterUsedFreeRun(m_zoneNumber, m_playerType);
            
            if ( m_progressionService.IsFreeRun() )
            {
                OnFreeRunUse.SafeInvoke();
            }
        }

        #region FSM
        /// <summary>
        /// Transition table for the level machine: each entry maps an action fired in a given
        /// source state to its target state.
        /// </summary>
        private sealed class LevelControllerFSMDescriptor : FSMDescriptor
        {
            /// <summary>
            /// Actions fired by the controller and its callbacks; Play has the most source states.
            /// </summary>
            public enum Action
            {
                Initialise,
                Play,
                Death,
                Revive,
                Quit,
                CompletedLevel,
                SelectBoost
            }
            /// <summary>
            /// States bound to handlers in the constructor; LevelSuccess is the only one with no
            /// outgoing transition.
            /// </summary>
            public enum State
            {
                CreatingEntities,
                Initialising,
                PrePlaying,
                BoostSelection,
                Playing,
                Dead,
                Reviving,
                LevelSuccess,
                LevelFailed
            }

            public LevelControllerFSMDescriptor()
            {
                AddTransitionInfo( Action.Initialise,   State.CreatingEntities,     State.Initialising );
                // Play from Initialising lands in PrePlaying, not Playing; from every other source
                // state listed here, the same action leads to Playing.
                AddTransitionInfo( Action.Play,         State.Initialising,         State.PrePlaying );
                AddTransitionInfo( Action.SelectBoost,  State.PrePlaying,           State.BoostSelection);
                AddTransitionInfo( Action.Play,         State.BoostSelection,       State.Playing );
                AddTransitionInfo( Action.Play,         State.PrePlaying,           State.Playing );
                // Dead and LevelFailed can also return to Playing with Play; the revive path goes
                // through Reviving instead.
                AddTransitionInfo( Action.Play,         State.Dead,                 State.Playing );
                AddTransitionInfo( Action.Play,         State.LevelFailed,          State.Playing );
                AddTransitionInfo( Action.Play,         State.Reviving,             State.Playing );
                AddTransitionInfo( Action.Death,        State.Playing,              State.Dead );
                // Revive only leaves Dead, and it is fired by OnDeathRetry after the revive count
                // is increased.
                AddTransitionInfo( Action.Revive,       State.Dead,                 State.Reviving );
                AddTransitionInfo( Action.CompletedLevel, State.Playing,            State.LevelSuccess );
                AddTransitionInfo( Action.Quit,         State.Dead,                 State.LevelFailed );
            }
        }
        #endregion
    }
}
