/*
 * Drives the in-level pause popup. It fills in level stats from the level bank account and the
 * timer, swaps the HUD for the pause UI, and handles the resume, retry, quit and settings buttons,
 * logging a uiInteraction analytics event for pause, resume and quit. Initialise must run before
 * any button handler, because it resolves every service the handlers use and subscribes to the
 * back button; OnDestroy undoes that subscription. Show and Hide drive the animator and the paused
 * flag, and static events tell other code about pause, retry and quit without needing a reference
 * to this view.
 */
namespace Goth
{
	using CoreFramework;
	using CoreFramework.Json;
	using MoreMountains.CorgiEngine;
	using MoreMountains.Tools;
	using System;
	using TabTale.Plugins.PSDK;
	using TMPro;
	using UnityEngine;

	public class PauseScreenView : MonoBehaviour
	{
		public static event Action OnRetryLevelClicked;
		public static event Action OnQuitClicked;
		public static event Action OnPauseClicked;

		[SerializeField] private SubObjectivesUIController m_objectivesPanel;

		[SerializeField] private TextMeshProUGUI m_grindText;
		[SerializeField] private TextMeshProUGUI m_timeText;
		[SerializeField] private TextMeshProUGUI m_scoreText;

		[SerializeField] private GameObject m_uniqueCollectCompleteObject;
		[SerializeField] private Animator m_animator;

		private GothInputManager m_inputManager;
		private LevelTimeService m_timeService;
		private BankService m_bankService;
		private LevelUIController m_levelUIController;
		private PauseService m_pauseService;
		private GothDialogService m_dialogService;
		private GothAudioService m_audioService;
		private BackButtonService m_backButtonService;
		private AnalyticsService m_analyticsService;
		private LocationService m_locationService;
		private NotificationService m_notificationService;

		/// <summary>
		/// Holds the last WolfPup balance read from the level account; any value of one or more
		/// shows the unique-collect-complete object.
		/// </summary>
		private int m_numCollectedUniques;

		private bool m_paused;

		/// <summary>
		/// When the language service supplies a Cyrillic font, the three stat labels switch to it;
		/// a null font leaves the fonts set in the inspector.
		/// </summary>
		private void Awake()
		{
			TMP_FontAsset cyrFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
			if (cyrFont != null) {
				m_grindText.font = cyrFont;
				m_timeText.font = cyrFont;
				m_scoreText.font = cyrFont;
			}
		}

		private void OnDestroy()
		{
			// The check covers destruction before Initialise ran, when no subscription exists to
			// remove.
			if (m_backButtonService != null) {
				m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
			}
		}

		public void Initialise(LocalDirector localDirector, LevelUIController levelUIController)
		{
			m_inputManager = InputManager.Instance as GothInputManager;
			m_timeService = localDirector.GetService<LevelTimeService>();
			m_bankService = GlobalDirector.Service<BankService>();
			m_levelUIController = levelUIController;
			m_pauseService = localDirector.GetService<PauseService>();
			m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
			m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
			m_analyticsService = GlobalDirector.Service<AnalyticsService>();
			m_locationService = GlobalDirector.Service<LocationService>();
			m_notificationService = GlobalDirector.Service<NotificationService>();

			m_backButtonService = GlobalDirector.Service<BackButtonService>();
			m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;

			m_objectivesPanel.Initialise(localDirector);
		}

		public void OnPausePressed()
		{
			Character player = LevelManager.Instance.Player;
			// Pausing is refused while the player is missing, at zero health, dead or respawning,
			// so nothing below runs in those cases.
			if(player != null && player._health.CurrentHealth > 0 && player.ConditionState.CurrentState != CharacterStates.CharacterConditions.Dead && player.ConditionState.CurrentState != CharacterStates.CharacterConditions.Respawn)
			{
				m_objectivesPanel.RefreshView();

				// Each balance is read by currency name from the LevelAccount account.
				m_grindText.text = m_bankService.GetBalance("Grind", "LevelAccount").ToString();
				m_timeText.text = TimeUtils.GetFormattedTime(m_timeService.GetCurrentTime(), 25);
				m_scoreText.text = m_bankService.GetBalance("Score", "LevelAccount").ToString();

				m_numCollectedUniques = m_bankService.GetBalance("WolfPup", "LevelAccount");
				bool hasCompleteWolfpup = m_numCollectedUniques >= 1;
				m_uniqueCollectCompleteObject.SetActive(hasCompleteWolfpup);

				m_inputManager.SetHUDVisible(false);
				m_levelUIController.TriggerPauseUI();
				m_audioService.Play2DSound("ButtonSelect_Positive", 0);
				// The four parameters are set first and then sent together with the uiInteraction
				// event; here the location string becomes "popupPause_pause".
				m_analyticsService.LogParameter("UIAction", "click");
				var uiname = "pause";
				m_analyticsService.LogParameter("UIName", uiname);
				var location = string.Format("{0}_{1}", "popupPause", uiname);
				m_analyticsService.LogParameter("UILocation", location);
				m_analyticsService.LogParameter("UIType", "button");
				m_analyticsService.LogEvent("uiInteraction", null, false);
			}
		}

		public void OnResumePressed()
		{
			m_inputManager.SetHUDVisible(true);
			m_analyticsService.LogParameter("UIAction", "click");
			var uiname = "resume";
			m_analyticsService.LogParameter("UIName", uiname);
			var location = string.Format("{0}_{1}", "popupPause", uiname);
			m_analyticsService.LogParameter("UILocation", location);
			m_analyticsService.LogParameter("UIType", "button");
			m_analyticsService.LogEvent("uiInteraction", null, false);

			m_levelUIController.TriggerGameUI(false);
			m_audioService.Play2DSound("ButtonSelect_Negative", 0);
		}

		public void OnQuitPressed()
		{
			m_audioService.Play2DSound("ButtonSelect_Positive", 0);
			m_analyticsService.LogParameter("UIAction", "click");
			var uiname = "quit";
			m_analyticsService.LogParameter("UIName", uiname);
			var location = string.Format("{0}_{1}", "popupPause", uiname);
			m_analyticsService.LogParameter("UILocation", location);
			m_analyticsService.LogParameter("UIType", "button");
			m_analyticsService.LogEvent("uiInteraction", null, false);

			// Listeners hear of the quit before any interstitial or scene change begins.
			OnQuitClicked.SafeInvoke ();

			// Requests the LevelSelect load, whose completion callback marks the level-select
			// director as entered from a level; hiding the popup and unpausing run right after the
			// request, not after the load finishes.
			Action switchSceneAction = () => {
				(GlobalDirector.Service<SceneService>() as GothSceneService).SwitchToScene("LevelSelect"
					, () => {
						LevelSelectLocalDirector levelSelectLocalDirector = Component.FindObjectOfType<LevelSelectLocalDirector>();
						levelSelectLocalDirector.SetEnteringFromLevel();
					}, false, true);
				Hide();
				m_pauseService.Unpause();
			};

			// With an interstitial due, the switch is handed to the location as its callback and
			// runs from there; otherwise it runs at once.
			if (InterstitialConfig.ShouldShowInterstitialOnQuit())
			{
				m_locationService.TryShowLocation(InterstitialLocation.FAIL, switchSceneAction);
			}
			else
			{
				switchSceneAction();
			}
		}

		public void OnRetryPressed()
		{
			// Unpauses before raising the retry event, so listeners act on an unpaused game.
			m_pauseService.Unpause();

			OnRetryLevelClicked.SafeInvoke();
		}

		public void TriggerShowSettings()
		{
			m_dialogService.PushSettingsDialog();
		}

		public void Show()
		{
			m_animator.SetTrigger("Show");
			// m_paused follows Show and Hide and is the flag the back-button handler checks.
			m_paused = true;

			OnPauseClicked.SafeInvoke();
		}

		public void Hide()
		{
			m_animator.SetTrigger("Hide");
			m_paused = false;
		}

		public void TriggerRevealed()
		{
		}

		public void TriggerDismissed()
		{
			// Deactivates the whole popup object once it has been dismissed.
			gameObject.SetActive(false);
		}

		private void OnBackButtonPressed()
		{
			if (m_paused)
			{
			}
		}
	}
}
