/*
 * Runs tutorial scripts by sending each command's m_type string to a handler registered in
 * Initialise, which must run before any command is executed. A handler that returns true has
 * finished the command at once. A handler that returns false reports completion later through
 * OnCommandExecuted, either from a Unity coroutine or from a NotificationService observer it
 * registered. Most deferring handlers store the command in m_activeCommand, and their callback
 * unregisters itself and passes that command on, so only one such command is tracked at a time.
 * m_targetScene and m_targetRenovationTarget hold the match conditions for the scene and
 * renovation waits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Goth
{
	public sealed class TutorialCommandProcessor : CommandProcessor
	{
		/// <summary>
		/// Handler signature: true when the command completed synchronously, false when a callback
		/// or coroutine will complete it later.
		/// </summary>
		private delegate bool CommandDelegate(Command command);

		// --- PRIVATE MEMBERS --- //
		
		private Dictionary<string, CommandDelegate> m_commandFunctions;

		private AnalyticsService m_analyticsService;
		private NotificationService m_notificationService;
		private GothSceneService m_sceneService;
		private ProgressionService m_progressionService;

		/// <summary>
		/// The single command waiting for a callback. Each deferring handler except Wait and Dialog
		/// overwrites it, and nothing here resets it after completion, so the null checks in the
		/// callbacks only catch a callback that fires before any such command has run.
		/// </summary>
		private Command m_activeCommand;
		/// <summary>
		/// Scene name that WaitForScene is waiting for; cleared once a scene change to it is seen.
		/// </summary>
		private string m_targetScene;
		/// <summary>
		/// Target whose button press completes WaitForRenovationInput; presses for any other target
		/// are ignored.
		/// </summary>
		private HotelSceneController.RenovationTarget m_targetRenovationTarget;
		
		// --- PUBLIC METHODS --- //

		public override void Initialise()
		{
			base.Initialise();

			m_analyticsService = GlobalDirector.Service<AnalyticsService>();
			m_notificationService = GlobalDirector.Service<NotificationService>();
			// The SceneService registration is cast with as, which gives null if that service is
			// not a GothSceneService; the scene-transition wait reads CurrentState from it.
			m_sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;
			m_progressionService = GlobalDirector.Service<ProgressionService>();
			
			// Keys are the command type names used in tutorial data, and a few differ from their
			// handler names: TriggerHotelTutorial runs ExecuteTriggerTutorial and
			// RewardTutorialLootBox runs ExecuteRewardLootBox. Dictionary.Add throws on a repeated
			// key, so each name can be registered once.
			m_commandFunctions = new Dictionary<string, CommandDelegate>();
			m_commandFunctions.Add("Wait", ExecuteWait);
			m_commandFunctions.Add("Pause", ExecutePause);
			m_commandFunctions.Add("Unpause", ExecuteUnpause);
			m_commandFunctions.Add("Dialog", ExecuteDialog);
			m_commandFunctions.Add("Highlight", ExecuteHighlight);
			m_commandFunctions.Add("HighlightClear", ExecuteHighlightClear);
			m_commandFunctions.Add("WaitForInput", ExecuteWaitForInput);
			m_commandFunctions.Add("ClearDialogOverlay", ExecuteClearDialogOverlay);
			m_commandFunctions.Add("WaitForScene", ExecuteWaitForScene);
			m_commandFunctions.Add("HotelIntroCeremony", ExecuteHotelIntroCeremony);
			m_commandFunctions.Add("HighlightHotelRoomOne", ExecuteHighlightHotelRoomOne);
			m_commandFunctions.Add("WaitForRoomOneClicked", ExecuteWaitForRoomOneClicked);
			m_commandFunctions.Add("FocusHotelRoomOne", ExecuteFocusHotelRoomOne);
			m_commandFunctions.Add("RewardItemsVisually", ExecuteRewardItemsVisually);
			m_commandFunctions.Add("RewardItemsLogically", ExecuteRewardItemsLogically);
			m_commandFunctions.Add("TutorialSectionComplete", ExecuteTutorialSectionComplete);
			m_commandFunctions.Add("WaitUntilSceneTransitionComplete", ExecuteWaitUntilSceneTransitionComplete);
			m_commandFunctions.Add("TriggerHotelTutorial", ExecuteTriggerTutorial);
			m_commandFunctions.Add("RevealDecorateButton", ExecuteRevealDecorateButton);
			m_commandFunctions.Add("WaitForRenovationInput", ExecuteWaitForRenovationInput);
			m_commandFunctions.Add("RevealDecorCatalog", ExecuteRevealDecorCatalog);
			m_commandFunctions.Add("WaitForRenovationStarted", ExecuteWaitForRenovationStarted);
			m_commandFunctions.Add("WaitForNewDecorAdded", ExecuteWaitForNewDecorAdded);
			m_commandFunctions.Add("EnableHomeButton", ExecuteEnableHomeButton);
			m_commandFunctions.Add("DialogIfInScene", ExecuteDialogIfInScene);
			m_commandFunctions.Add("TransitionToScene", ExecuteTransitionToScene);
			m_commandFunctions.Add("WaitUntilTutorialReady", ExecuteWaitUntilTutorialReady);
			m_commandFunctions.Add("ReadyToContinueTutorial", ExecuteReadyToContinueTutorial);
			m_commandFunctions.Add("EnableRushRenovationButton", ExecuteEnableRushRenovationButton);
			m_commandFunctions.Add("RevealPaintCatalog", ExecuteRevealPaintCatalog);
			m_commandFunctions.Add("EnableHotelButton", ExecuteEnableHotelButton);
			m_commandFunctions.Add("RewardTutorialLootBox", ExecuteRewardLootBox);
			m_commandFunctions.Add("FocusHotel", ExecuteFocusHotel);
			m_commandFunctions.Add("CompleteMetagameTutorial", ExecuteCompleteMetagameTutorial);
			m_commandFunctions.Add("TutorialComplete", ExecuteTutorialComplete);
			m_commandFunctions.Add("TutorialStepEvent", ExecuteTutorialStepEvent);
			m_commandFunctions.Add("RefreshBoostUI", ExecuteRefreshBoostUI);
			m_commandFunctions.Add("ExitZoneLocked", ExecuteExitZoneLocked);
		}

		protected override bool ExecuteCommandInternal(Command command)
		{
			// Hidden-dialog rule: when tutorial dialog visibility is off and the last played level
			// is 3 or lower, a Dialog command outside the Hotel scene is reported complete without
			// being shown. For example, last level 2 in LevelSelect skips it, while the same
			// command in Hotel, or at level 4, runs normally. ExecuteTutorialStepEvent applies the
			// same condition.
			if (!TutorialConfig.GetTutorialDialogVisibility()
			    && command.m_type == "Dialog"
			    && m_progressionService.ProgressionData.m_lastPlayedLevel <= 3)
			{
				string currentSceneName = SceneManager.GetActiveScene().name;
				if (currentSceneName != "Hotel")
				{
					return true;
				}
			}

			bool execute = false;
			// An unregistered type is only logged; execute stays false and nothing is started that
			// would later complete the command.
			if (!m_commandFunctions.ContainsKey(command.m_type))
			{
				Debug.LogErrorFormat("Unhandled command type: {0}", command.m_type);
			}
			else
			{
				execute = m_commandFunctions[command.m_type](command);
			}
			return execute;
		}

		// --- PRIVATE METHODS --- //

		private bool ExecuteWait(Command command)
		{
			// A missing Delay is logged, and the wait still runs with 0 seconds.
			float delay = 0f;
			if (!command.m_parameters.ContainsKey("Delay"))
			{
				Debug.LogErrorFormat("Failed to get value for key '{0}' in command '{1}'", "Delay", command.m_type);
			}
			else
			{
				delay = command.m_parameters.GetFloat("Delay");
			}
			// WaitForSecondsRealtime counts unscaled time, so Time.timeScale does not affect the
			// delay. The coroutine completes the command it was given and leaves m_activeCommand
			// untouched.
			GlobalDirector.ExecuteCoroutine(WaitCoroutine(command, delay));
			return false;
		}

		private bool ExecutePause(Command command)
		{
			// Pause and Unpause only post a notification for the level code to act on, and finish
			// immediately.
			m_notificationService.PostNotification(GothNotifications.k_pauseLevel);
			return true;
		}

		private bool ExecuteUnpause(Command command)
		{
			m_notificationService.PostNotification(GothNotifications.k_unpauseLevel);
			return true;
		}

		/// <summary>
		/// The command is not stored in m_activeCommand; the finish callback completes with null.
		/// Registering before posting the start means a finish notification sent during that post
		/// is still received.
		/// </summary>
		private bool ExecuteDialog(Command command)
		{
			// This will notify us when the dialog has finished
			m_notificationService.AddObserver(GothNotifications.k_dialogSequenceFinished, OnDialogSequenceFinished);

			// Let the GUI instruction pop up
			m_notificationService.PostNotification(GothNotifications.k_dialogSequenceStart, null, command.m_parameters);
			
			// Return false, we don't want to execute the next command until we receive the notification that the dialog is finished
			return false;
		}

		/// <summary>
		/// Highlight parameters pass straight through as notification data for the highlighting
		/// code to read.
		/// </summary>
		private bool ExecuteHighlight(Command command)
		{
			m_notificationService.PostNotification(GothNotifications.k_highlightObjects, null, command.m_parameters);
			return true;
		}

		private bool ExecuteHighlightClear(Command command)
		{
			m_notificationService.PostNotification(GothNotifications.k_highlightClear);
			return true;
		}

		private bool ExecuteWaitForInput(Command command)
		{
			// Stored so OnTutorialInputReceived can complete it; that callback accepts the first
			// input notification without looking at its data.
			m_activeCommand = command;

			// This will notify us when we have received the correct input
			m_notificationService.AddObserver(GothNotifications.k_tutorialInputReceived, OnTutorialInputReceived);

			// Wait for user input involving the highlighted objects
			m_notificationService.PostNotification(GothNotifications.k_tutorialWaitForInput, null, command.m_parameters);

			// Return false, we don't want to execute the next command until we receive the notification and have the "WaitForInput" command finished
			return false;
		}

		private bool ExecuteWaitForScene(Command command)
		{
			// Without TargetScene the command is logged and skipped. Otherwise only a later
			// k_tutorialSceneChanged naming that scene completes it; already being in the scene
			// does not.
			if (!command.m_parameters.ContainsKey("TargetScene"))
			{
				Debug.LogError("No target scene data found");
				return true;
			}

			m_targetScene = command.m_parameters["TargetScene"].AsString();
			m_activeCommand = command;

			// This will notify us when the scene has changed
			m_notificationService.AddObserver(GothNotifications.k_tutorialSceneChanged, OnSceneChanged);

			return false;
		}

		private bool ExecuteHotelIntroCeremony(Command command)
		{
			// The observer is added before SetIntroTutorial, so a ceremony that finishes during
			// that call still completes the command.
			m_activeCommand = command;

			// This will notify us when the ceremony has finished
			m_notificationService.AddObserver(GothNotifications.k_tutorialHotelIntroCompleted, OnHotelIntroCompleted);
			
			// This step needs a HotelLocalDirector in a loaded scene, because FindObjectOfType
			// returns null when none is active.
			HotelLocalDirector localDirector = GameObject.FindObjectOfType<HotelLocalDirector>();
			localDirector.SetIntroTutorial(1);

			return false;
		}

		private bool ExecuteHighlightHotelRoomOne(Command command)
		{
			m_notificationService.PostNotification(GothNotifications.k_tutorialHighlightHotelRoomOne);
			return true;
		}

		private bool ExecuteWaitForRoomOneClicked(Command command)
		{
			// Any room-clicked notification completes the wait; its data is not inspected.
			m_activeCommand = command;

			// This will notify us when room one is clicked
			m_notificationService.AddObserver(GothNotifications.k_tutorialRoomClicked, OnTutorialRoomClicked);

			return false;
		}

		private bool ExecuteFocusHotelRoomOne(Command command)
		{
			// The observer is added before the focus request, so a focused notification raised
			// immediately is not missed.
			m_activeCommand = command;

			// This will notify us when the camera has focused on room one
			m_notificationService.AddObserver(GothNotifications.k_tutorialRoomOneFocused, OnRoomOneFocused);

			// Zoom in on room one
			m_notificationService.PostNotification(GothNotifications.k_tutorialFocusHotelRoomOne);

			return false;
		}

		private bool ExecuteRewardItemsVisually(Command command)
		{
			// Both ItemType and ItemQuantity are required; if either is missing, the command
			// completes without any reward.
			if (!command.m_parameters.ContainsKey("ItemType"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "ItemType");
				return true;
			}

			if (!command.m_parameters.ContainsKey("ItemQuantity"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "ItemQuantity");
				return true;
			}

			// ItemType is parsed here as a LootBoxItem enum, while ExecuteRewardItemsLogically
			// reads the same key as a plain string. The ceremony only plays visuals, and this
			// handler makes no bank deposit.
			LootBoxData.LootBoxItem itemType = command.m_parameters["ItemType"].AsEnum<LootBoxData.LootBoxItem>();
			int itemQuantity = command.m_parameters["ItemQuantity"].AsInt();
			
			RewardsService rewardService = GlobalDirector.Service<RewardsService>();
			rewardService.PlayRewardCeremony(itemType, itemQuantity, Vector3.zero);
			
			// Only Grind rewards are also logged to analytics, as a soft currency transaction. For
			// example, ItemQuantity 50 plays the ceremony for 50 and logs GRIND with quantity 50;
			// other item types log nothing.
			if (itemType == LootBoxData.LootBoxItem.Grind)
			{
				var useData = new Dictionary<string, object>
				{
					{
						"virtualCurrencies", new List<object>
						{
							AnalyticsUtils.CreateVirtualCurrencyItem("softcurrency", "GRIND", itemQuantity)
						}
					}
				};

				var transactionData = new Dictionary<string, object>();
				m_analyticsService.LogTransaction("use", useData, transactionData, null, "TRADE");
			}

			return true;
		}

		private bool ExecuteRewardItemsLogically(Command command)
		{
			if (!command.m_parameters.ContainsKey("ItemType"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "ItemType");
				return true;
			}

			if (!command.m_parameters.ContainsKey("ItemQuantity"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "ItemQuantity");
				return true;
			}

			// The type string is used directly as the bank key, so it has to match the names
			// BankService deposits under.
			string itemType = command.m_parameters["ItemType"].AsString();
			int itemQuantity = command.m_parameters["ItemQuantity"].AsInt();
			
			BankService bankService = GlobalDirector.Service<BankService>();
			bankService.Deposit(itemType, itemQuantity);
			
			return true;
		}

		private bool ExecuteTutorialSectionComplete(Command command)
		{
			if (!command.m_parameters.ContainsKey("TutorialID"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "TutorialID");
				return true;
			}

			// TutorialID is an index. GetTutorialID maps 1 to 6 to ids, so 3 marks TutorialHotel3
			// as encountered, while 0 or 7 give null and nothing is recorded. The command
			// completes either way.
			int tutorialIndex = command.m_parameters["TutorialID"].AsInt();

			string tutorialId = TutorialIdentifiers.GetTutorialID(tutorialIndex);
			if (!string.IsNullOrEmpty(tutorialId))
			{
				Debug.LogFormat("Tutorial section complete: {0}", tutorialIndex);
				FirstEncounterService firstEncounterService = GlobalDirector.Service<FirstEncounterService>();
				firstEncounterService.SetEncountered(tutorialId);
			}

			return true;
		}

		private bool ExecuteWaitUntilSceneTransitionComplete(Command command)
		{
			// If no scene transition is active, we can just return immediately
			if (m_sceneService.CurrentState == SceneService.State.Idle)
			{
				return true;
			}

			// Set before the coroutine starts, so the coroutine can complete this command once the
			// scene service reports Idle.
			m_activeCommand = command;

			// Otherwise, we have to start a coroutine to wait for the new scene to finish initialising
			GlobalDirector.ExecuteCoroutine(WaitUntilSceneTransitionCompleteCoroutine());

			return false;
		}

		private bool ExecuteTriggerTutorial(Command command)
		{
			if (!command.m_parameters.ContainsKey("TutorialID"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "TutorialID");
				return true;
			}

			// Unlike ExecuteTutorialSectionComplete, the mapped id is not checked, so an index
			// outside 1 to 6 passes null to TriggerTutorial.
			int tutorialIndex = command.m_parameters["TutorialID"].AsInt();
			
			TutorialService tutorialService = GlobalDirector.Service<TutorialService>();
			tutorialService.TriggerTutorial(TutorialIdentifiers.GetTutorialID(tutorialIndex));

			return true;
		}

		private bool ExecuteRevealDecorateButton(Command command)
		{
			// The key is only checked for presence; the full parameters are forwarded for the
			// listener to read the target.
			if (!command.m_parameters.ContainsKey("RenovationTarget"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "RenovationTarget");
				return true;
			}

			m_notificationService.PostNotification(GothNotifications.k_tutorialRevealDecorateButton, null, command.m_parameters);
			return true;
		}

		private bool ExecuteWaitForRenovationInput(Command command)
		{
			if (!command.m_parameters.ContainsKey("RenovationTarget"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "RenovationTarget");
				return true;
			}

			// Parsed once here; OnRenovationButtonPressed compares each press against this value.
			m_targetRenovationTarget = command.m_parameters["RenovationTarget"].AsEnum<HotelSceneController.RenovationTarget>();
			m_activeCommand = command;

			// This will notify us when the renovate target button has been pressed
			m_notificationService.AddObserver(GothNotifications.k_tutorialRenovationButtonPressed, OnRenovationButtonPressed);

			return false;
		}

		private bool ExecuteRevealDecorCatalog(Command command)
		{
			m_notificationService.PostNotification(GothNotifications.k_tutorialRevealDecorCatalog, null, command.m_parameters);
			return true;
		}

		private bool ExecuteWaitForRenovationStarted(Command command)
		{
			// Any renovation-started notification completes the wait.
			m_activeCommand = command;

			// This will notify us when a renovation has started
			m_notificationService.AddObserver(GothNotifications.k_tutorialRenovationStarted, OnRenovationStarted);

			return false;
		}

		private bool ExecuteWaitForNewDecorAdded(Command command)
		{
			HotelDataService hotelDataService = GlobalDirector.Service<HotelDataService>();
			// With no renovation in progress, the command completes at once instead of waiting for
			// a decor-added notification.
			if (!hotelDataService.RenovationInProgress())
			{
				return true;
			}
			
			m_activeCommand = command;

			// This will notify us when a renovation has finished
			m_notificationService.AddObserver(GothNotifications.k_tutorialNewDecorAdded, OnNewDecorAdded);

			return false;
		}

		private bool ExecuteEnableHomeButton(Command command)
		{
			m_notificationService.PostNotification(GothNotifications.k_tutorialEnableHomeButton);
			return true;
		}

		private bool ExecuteDialogIfInScene(Command command)
		{
			// The dialog is shown only in LevelSelect, through ExecuteDialog; elsewhere the
			// command completes immediately. The hidden-dialog skip in ExecuteCommandInternal
			// matches only the type "Dialog", so it never applies to this command.
			if (string.Equals(SceneManager.GetActiveScene().name, "LevelSelect"))
			{
				return ExecuteDialog(command);
			}
			return true;
		}

		private bool ExecuteTransitionToScene(Command command)
		{
			string currentSceneName = SceneManager.GetActiveScene().name;
			// Already being in Hotel completes the command without switching, whatever TargetScene
			// says.
			if (string.Equals(currentSceneName, "Hotel"))
			{
				return true;
			}

			if (!command.m_parameters.ContainsKey("TargetScene"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "TargetScene");
				return true;
			}

			// k_sceneChanged is posted before the switch begins. The command completes as soon as
			// the switch is requested; waiting for the load is left to commands such as
			// WaitUntilSceneTransitionComplete or WaitForScene.
			m_notificationService.PostNotification(GothNotifications.k_sceneChanged);
			
			string newSceneName = command.m_parameters["TargetScene"].AsString();
			GothSceneService sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;
			sceneService.SwitchToScene(newSceneName,null, false, true);
			return true;
		}

		private bool ExecuteWaitUntilTutorialReady(Command command)
		{
			if (!command.m_parameters.ContainsKey("TutorialID"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "TutorialID");
				return true;
			}
			
			int tutorialIndex = command.m_parameters["TutorialID"].AsInt();
			TutorialService tutorialService = GlobalDirector.Service<TutorialService>();
			// The index is passed to TutorialService as is, not mapped through GetTutorialID. If
			// it is not ready yet, a coroutine polls every frame until the flag for that index is
			// set, for example by ExecuteReadyToContinueTutorial.
			bool isReady = tutorialService.IsReadyToContinueTutorial(tutorialIndex);
			if (isReady)
			{
				return true;
			}
			
			m_activeCommand = command;
			GlobalDirector.ExecuteCoroutine(WaitUntilTutorialReadyCoroutine(tutorialIndex));
			return false;
		}

		private bool ExecuteReadyToContinueTutorial(Command command)
		{
			if (!command.m_parameters.ContainsKey("TutorialID"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "TutorialID");
				return true;
			}
			
			int tutorialIndex = command.m_parameters["TutorialID"].AsInt();
			TutorialService tutorialService = GlobalDirector.Service<TutorialService>();
			// Setting the flag releases any WaitUntilTutorialReady coroutine polling the same
			// index.
			tutorialService.SetReadyToContinueTutorial(tutorialIndex, true);
			
			return true;
		}
		
		
		public bool ExecuteEnableRushRenovationButton(Command command)
		{
			m_notificationService.PostNotification(GothNotifications.k_tutorialEnableRushRenovationButton);
			return true;
		}

		public bool ExecuteRevealPaintCatalog(Command command)
		{
			m_notificationService.PostNotification(GothNotifications.k_tutorialRevealPaintCatalog);
			return true;
		}

		public bool ExecuteEnableHotelButton(Command command)
		{
			m_notificationService.PostNotification(GothNotifications.k_tutorialEnableHotelButton);
			return true;
		}

		public bool ExecuteRewardLootBox(Command command)
		{
			// The observer is added before the loot box is granted, so an opened notification
			// raised during RewardTutorialLootBox is still caught.
			m_activeCommand = command;
			
			// This will notify us when the loot box has been opened
			m_notificationService.AddObserver(GothNotifications.k_lootBoxOpened, OnLootBoxOpened);
			
			LootBoxService lootBoxService = GlobalDirector.Service<LootBoxService>();
			lootBoxService.RewardTutorialLootBox();

			return false;
		}

		public bool ExecuteFocusHotel(Command command)
		{
			// Same pattern as the room-one focus: register the observer first, then request the
			// camera move.
			m_activeCommand = command;

			// This will notify us when the camera has focused on the hotel
			m_notificationService.AddObserver(GothNotifications.k_tutorialFocusedHotel, OnFocusedHotel);

			// Zoom in on hotel
			m_notificationService.PostNotification(GothNotifications.k_tutorialTriggerFocusHotel);

			return false;
		}

		public bool ExecuteCompleteMetagameTutorial(Command command)
		{
			m_notificationService.PostNotification(GothNotifications.k_tutorialCompletedMetagame);
			return true;
		}

		public bool ExecuteTutorialComplete(Command command)
		{
			if (!command.m_parameters.ContainsKey("TutorialID"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "TutorialID");
				return true;
			}

			// Here TutorialID is read as the full id string, not as the 1 to 6 index that
			// ExecuteTutorialSectionComplete maps, so the data must give the id itself.
			string tutorialId = command.m_parameters["TutorialID"].AsString();
			FirstEncounterService firstEncounterService = GlobalDirector.Service<FirstEncounterService>();
			firstEncounterService.SetEncountered(tutorialId);
			
			return true;
		}

		public bool ExecuteTutorialStepEvent(Command command)
		{
			if (!command.m_parameters.ContainsKey("StepData"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "StepData");
				return true;
			}
			
			List<TutorialStepData> tutorialStepDatas = command.m_parameters["StepData"].AsListOfSerializables<TutorialStepData>();
			
			// Same hidden-dialog condition as ExecuteCommandInternal: in that state, step events
			// outside Hotel are not logged at all. In every other case, each step logs its four
			// parameters and then one tutorialStep event, so a list of three steps sends three
			// events.
			if (!TutorialConfig.GetTutorialDialogVisibility()
			    && m_progressionService.ProgressionData.m_lastPlayedLevel <= 3)
			{
				string currentSceneName = SceneManager.GetActiveScene().name;
				if (currentSceneName != "Hotel")
				{
					return true;
				}

				foreach (TutorialStepData tutorialStepData in tutorialStepDatas)
				{
					m_analyticsService.LogParameter("stepType", tutorialStepData.m_stepType);
					m_analyticsService.LogParameter("tutorialName", tutorialStepData.m_tutorialName);
					m_analyticsService.LogParameter("tutorialStepID", tutorialStepData.m_tutorialStepId);
					m_analyticsService.LogParameter("tutorialStepName", tutorialStepData.m_tutorialStepName);

					m_analyticsService.LogEvent("tutorialStep", null, false);
				}
			}
			else
			{
				foreach (TutorialStepData tutorialStepData in tutorialStepDatas)
				{
					m_analyticsService.LogParameter("stepType", tutorialStepData.m_stepType);
					m_analyticsService.LogParameter("tutorialName", tutorialStepData.m_tutorialName);
					m_analyticsService.LogParameter("tutorialStepID", tutorialStepData.m_tutorialStepId);
					m_analyticsService.LogParameter("tutorialStepName", tutorialStepData.m_tutorialStepName);

					m_analyticsService.LogEvent("tutorialStep", null, false);
				}
			}
			
			return true;
		}
		
		public bool ExecuteRefreshBoostUI(Command command)
		{
			// SelectBoost is only checked for presence; the parameters are forwarded whole.
			if (!command.m_parameters.ContainsKey("SelectBoost"))
			{
				Debug.LogErrorFormat("No value found for key: {0}", "SelectBoost");
				return true;
			}
			
			m_notificationService.PostNotification(GothNotifications.k_tutorialRefreshBoostUI, null, command.m_parameters);
			return true;
		}

		public bool ExecuteExitZoneLocked(Command command)
		{
			m_notificationService.PostNotification(GothNotifications.k_tutorialExitZoneLocked);
			return true;
		}

		// --- PRIVATE METHODS --- //
		
		private bool ExecuteClearDialogOverlay(Command command)
		{
			// Posted with no sender and no data.
			m_notificationService.PostNotification(GothNotifications.k_clearDialogOverlay, null, null);
			return true;
		}

		// --- COROUTINES & CALLBACKS --- //

		private IEnumerator WaitCoroutine(Command command, float delay)
		{
			yield return new WaitForSecondsRealtime(delay);
			OnCommandExecuted(command);
		}

		private void OnDialogSequenceFinished(Notification notification)
		{
			// Removed on the first finish notification. Completes with null because ExecuteDialog
			// never sets m_activeCommand.
			m_notificationService.RemoveObserver(OnDialogSequenceFinished);
			OnCommandExecuted(null);
		}

		private void OnTutorialInputReceived(Notification notification)
		{
			// Removed before the null check, so even an unexpected notification ends the
			// subscription. OnHotelIntroCompleted, OnTutorialRoomClicked and OnRoomOneFocused use
			// the same order.
			m_notificationService.RemoveObserver(OnTutorialInputReceived);

			if (m_activeCommand == null)
			{
				Debug.LogError("No command is being executed");
				return;
			}

			OnCommandExecuted(m_activeCommand);
		}

		private void OnSceneChanged(Notification notification)
		{
			// When the data is missing or the active command is null, the command does not
			// complete and the observer stays for a later scene change.
			if (!notification.m_data.ContainsKey("NewScene"))
			{
				Debug.LogError("Failed to get new scene data");
				return;
			}

			if (m_activeCommand == null)
			{
				Debug.LogError("No active tutorial command");
				return;
			}

			string newScene = notification.m_data["NewScene"].AsString();
			// On a scene other than the target, the observer stays, so a later arrival at the
			// target is seen.
			if (String.Equals(newScene, m_targetScene))
			{
				m_notificationService.RemoveObserver(OnSceneChanged);
				// Only m_targetScene is cleared; m_activeCommand keeps the finished command.
				m_targetScene = null;
				OnCommandExecuted(m_activeCommand);
			}
		}

		private void OnHotelIntroCompleted(Notification notification)
		{
			m_notificationService.RemoveObserver(OnHotelIntroCompleted);

			if (m_activeCommand == null)
			{
				Debug.LogError("No active tutorial command");
				return;
			}

			OnCommandExecuted(m_activeCommand);
		}

		private void OnTutorialRoomClicked(Notification notification)
		{
			m_notificationService.RemoveObserver(OnTutorialRoomClicked);

			if (m_activeCommand == null)
			{
				Debug.LogError("No active tutorial command");
				return;
			}

			OnCommandExecuted(m_activeCommand);
		}

		private void OnRoomOneFocused(Notification notification)
		{
			m_notificationService.RemoveObserver(OnRoomOneFocused);

			if (m_activeCommand == null)
			{
				Debug.LogError("No active tutorial command");
				return;
			}

			OnCommandExecuted(m_activeCommand);
		}

		private IEnumerator WaitUntilSceneTransitionCompleteCoroutine()
		{
			// WaitUntil re-evaluates the lambda every frame, reading m_sceneService each time.
			yield return new WaitUntil(() => m_sceneService.CurrentState == SceneService.State.Idle);

			if (m_activeCommand == null)
			{
				Debug.LogError("No active tutorial command");
				yield break;
			}

			OnCommandExecuted(m_activeCommand);
		}

		private IEnumerator WaitUntilTutorialReadyCoroutine(int tutorialID)
		{
			TutorialService tutorialService = GlobalDirector.Service<TutorialService>();
			
			yield return new WaitUntil(() => tutorialService.IsReadyToContinueTutorial(tutorialID));

			if (m_activeCommand == null)
			{
				Debug.LogError("No active tutorial command");
				yield break;
			}
			
			OnCommandExecuted(m_activeCommand);
		}

		private void OnRenovationButtonPressed(Notification notification)
		{
			// Missing data or a different target returns early with the observer still registered,
			// so the wait continues until the expected target is pressed.
			if (!notification.m_data.ContainsKey("RenovationTarget"))
			{
				Debug.LogErrorFormat("No data found for key: {0}", "RenovationTarget");
				return;
			}

			if (m_activeCommand == null)
			{
				Debug.LogError("No active tutorial command");
				return;
			}

			HotelSceneController.RenovationTarget renovationTarget = notification.m_data["RenovationTarget"].AsEnum<HotelSceneController.RenovationTarget>();
			if (renovationTarget == m_targetRenovationTarget)
			{
				m_notificationService.RemoveObserver(OnRenovationButtonPressed);
				OnCommandExecuted(m_activeCommand);
			}
		}
		
		private void OnRenovationStarted(Notification notification)
		{
			// Here the null check comes before removal, so with no active command the observer
			// stays registered for a later notification. OnNewDecorAdded, OnLootBoxOpened and
			// OnFocusedHotel follow the same order.
			if (m_activeCommand == null)
			{
				Debug.LogError("No active tutorial command");
				return;
			}

			m_notificationService.RemoveObserver(OnRenovationStarted);
			OnCommandExecuted(m_activeCommand);
		}

		private void OnNewDecorAdded(Notification notification)
		{
			if (m_activeCommand == null)
			{
				Debug.LogError("No active tutorial command");
				return;
			}

			m_notificationService.RemoveObserver(OnNewDecorAdded);
			OnCommandExecuted(m_activeCommand);
		}

		private void OnLootBoxOpened(Notification notification)
		{
			if (m_activeCommand == null)
			{
				Debug.LogError("No active tutorial command");
				return;
			}

			m_notificationService.RemoveObserver(OnLootBoxOpened);
			
			OnCommandExecuted (m_activeCommand);
		}

		private void OnFocusedHotel(Notification notification)
		{
			if (m_activeCommand == null)
			{
				Debug.LogError("No active tutorial command");
				return;
			}

			m_notificationService.RemoveObserver(OnFocusedHotel);
			OnCommandExecuted(m_activeCommand);
		}
	}
}
