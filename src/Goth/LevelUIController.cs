using CoreFramework;
using System;
using UnityEngine;

namespace Goth
{
	/// <summary>
	/// The level scene's UI hub, found in the scene by LevelFactory. It builds the in-level screens
	/// (pause, debug, boost selection, death, failed and success) from their prefabs and switches
	/// between them and the game HUD as LevelController moves through its states. Only one screen
	/// is current at a time.
	/// </summary>
	public sealed class LevelUIController : MonoBehaviour
	{
		#region Types

		/// <summary>
		/// The screen currently shown over the level.
		/// </summary>
		private enum UIState
		{
			None,
			Game,
			Pause,
			Debug,
			BoostSelection,
			Death,
			Failed,
			Success
		}

		#endregion

		#region Constants

		/// <summary>
		/// These paths are the ones LevelFactory.PreloadData warms; keep the two lists in step.
		/// </summary>
		public const string k_prefabPathDeathUI = "Prefabs/UI/Level/DeathCanvas";
		public const string k_prefabPathFailedUI = "Prefabs/UI/Level/LevelFailedContainer";
		public const string k_prefabPathSuccessUI = "Prefabs/UI/Level/LevelSuccessContainer";
		public const string k_prefabPathBoostSelectionUI = "Prefabs/UI/Level/BoostSelectionUI";
		public const string k_prefabPathPauseUI = "Prefabs/UI/Level/LevelPauseUI";
		public const string k_prefabPathDebugUI = "Prefabs/UI/Level/LevelDebugUI";

		#endregion

		#region Fields (Serialised)

		[SerializeField] TopHUDController m_topHUD = null;
		[SerializeField] GameObject m_objectVignette = null;

		#endregion

		#region Fields (Non-Serialised)

		// UI Views
		PauseScreenView m_pauseView = null;
		DebugMenuUIController m_debugMenu = null;
		BoostSelectionView m_boostSelectionView = null;
		DeathUIController m_deathUIController = null;
		FailedUIController m_failedUIController = null;
		SuccessUIView m_successView = null;
		SuccessUIController m_successUIController = null;

		LevelController m_levelController = null;
		GothInputManager m_inputManager = null;

		PauseService m_pauseService = null;
		GothDialogService m_dialogService = null;
		IAPService m_iapService = null;

		UIState m_state = UIState.None;

		#endregion

		#region Properties

		public BoostSelectionView BoostSelectionUIController { get { return m_boostSelectionView; } }
		public SuccessUIController SuccessUIController { get { return m_successUIController; } }
		public DeathUIController DeathUIController { get { return m_deathUIController; } }
		public FailedUIController FailedUIController { get { return m_failedUIController; } }

		#endregion

		#region Private Methods

		/// <summary>
		/// Removes the handlers added in InitialiseLate; the pause view's events are static, so
		/// they would otherwise keep this controller and its level alive after the scene goes.
		/// </summary>
		void OnDestroy()
		{
			PauseScreenView.OnRetryLevelClicked -= OnRetryFromPauseClicked;
			PauseScreenView.OnQuitClicked -= OnQuitFromPauseClicked;

			if (m_debugMenu != null)
			{
				m_debugMenu.Dispose();
				m_debugMenu = null;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Builds every screen, hidden. It runs while the level controller is being constructed,
		/// so the screens and their events exist when the controller subscribes to them; the
		/// screens that need the player or the objectives are set up in InitialiseLate.
		/// </summary>
		public void Initialise(LocalDirector localDirector)
		{
			m_pauseService = localDirector.GetService<PauseService>();
			m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
			m_iapService = GlobalDirector.Service<IAPService>();

			// The screens are built once per scene; a second call only fetches the services again.
			if (m_deathUIController != null)
			{
				return;
			}

			// Death
			GameObject deathInstance = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathDeathUI, transform);
			m_deathUIController = deathInstance.GetComponentOrAssert<DeathUIController>();
			deathInstance.SetActive(false);

			// Failed
			GameObject failedInstance = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathFailedUI, transform);
			m_failedUIController = failedInstance.GetComponentOrAssert<FailedUIController>();
			failedInstance.SetActive(false);

			// Success
			GameObject successInstance = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathSuccessUI, transform);
			m_successView = successInstance.GetComponentOrAssert<SuccessUIView>();
			m_successUIController = new SuccessUIController(localDirector, m_successView, this);
			successInstance.SetActive(false);

			// Boost selection
			GameObject boostSelectionInstance = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathBoostSelectionUI, transform);
			m_boostSelectionView = boostSelectionInstance.GetComponentOrAssert<BoostSelectionView>();
			boostSelectionInstance.SetActive(false);

			// Pause
			GameObject pauseInstance = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathPauseUI, transform);
			m_pauseView = pauseInstance.GetComponentOrAssert<PauseScreenView>();
			pauseInstance.SetActive(false);

			// Debug
			GameObject debugInstance = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathDebugUI, transform);
			m_debugMenu = debugInstance.GetComponentOrAssert<DebugMenuUIController>();
			debugInstance.SetActive(false);

			SetVignetteActive(true);
		}

		/// <summary>
		/// Finishes the screens once the player, the input manager and the objectives exist, and
		/// ties the pause screen's retry and quit to the level controller.
		/// </summary>
		public void InitialiseLate(LocalDirector localDirector, LevelController levelController, GothInputManager inputManager, LevelData levelData, PlayerType playerType)
		{
			m_levelController = levelController;
			m_inputManager = inputManager;

			m_pauseView.Initialise(localDirector, this);
			m_debugMenu.Initialise(localDirector, this, levelData.m_id);
			m_boostSelectionView.Initialise(localDirector, levelController);
			m_deathUIController.Initialise(levelController.GetLevelNumber());
			m_failedUIController.Initialise(levelController.GetLevelNumber());
			m_topHUD.Initialise(localDirector, levelController.GetPlayer(), playerType, m_pauseView, m_debugMenu, levelData);

			// Unsubscribing first leaves exactly one handler attached if this runs again.
			PauseScreenView.OnRetryLevelClicked -= OnRetryFromPauseClicked;
			PauseScreenView.OnRetryLevelClicked += OnRetryFromPauseClicked;
			PauseScreenView.OnQuitClicked -= OnQuitFromPauseClicked;
			PauseScreenView.OnQuitClicked += OnQuitFromPauseClicked;
		}

		/// <summary>
		/// Shows the game HUD and closes whatever screen is open. keepPaused leaves the level
		/// paused; otherwise the pause service is released, which is how the pause and debug menus
		/// resume play.
		/// </summary>
		public void TriggerGameUI(bool keepPaused)
		{
			HideCurrentScreen();

			m_state = UIState.Game;
			SetHUDActive(true);

			if (!keepPaused)
			{
				m_pauseService.Unpause();
			}
		}

		/// <summary>
		/// Pauses the level and opens the pause menu. PauseScreenView has already refused this
		/// while the player is dead or respawning.
		/// </summary>
		public void TriggerPauseUI()
		{
			ShowPausedScreen(UIState.Pause);

			m_pauseView.gameObject.SetActive(true);
			m_pauseView.Show();
		}

		/// <summary>
		/// The back button's pause: it opens the pause menu during play and resumes from it, and
		/// does nothing over any other screen, an open dialog or the store.
		/// </summary>
		public void TogglePauseUI()
		{
			if (m_dialogService.AreDialogsOpen() || m_iapService.IsStoreOpen() || m_iapService.WasStoreJustDismissed())
			{
				return;
			}

			if (m_state == UIState.Pause)
			{
				m_pauseView.OnResumePressed();
			}
			else if (m_state == UIState.Game && m_levelController != null && m_levelController.IsGameplayState())
			{
				// The pause view runs its own checks and analytics, then calls TriggerPauseUI.
				m_pauseView.OnPausePressed();
			}
		}

		/// <summary>
		/// Opens the debug menu over the level and pauses it. The menu is activated here at once,
		/// because DebugMenuUIController.ToggleMenu reads its active state straight after.
		/// </summary>
		public void TriggerDebugUI()
		{
			ShowPausedScreen(UIState.Debug);

			m_debugMenu.gameObject.SetActive(true);
		}

		/// <summary>
		/// Shows the pre-level boost picker; its play button reaches LevelController through
		/// BoostSelectionView.OnPlayPressed.
		/// </summary>
		public void TriggerBoostSelectionUI()
		{
			HideCurrentScreen();

			m_state = UIState.BoostSelection;
			SetHUDActive(false);

			m_boostSelectionView.gameObject.SetActive(true);
			m_boostSelectionView.Show();
		}

		/// <summary>
		/// Shows the revive offer at the given premium cost (0 revives for free). The death screen
		/// takes the payment and raises OnContinue only once the revive is paid for.
		/// </summary>
		public void TriggerDeathUI(int reviveCost)
		{
			HideCurrentScreen();

			m_state = UIState.Death;
			SetHUDActive(false);

			m_deathUIController.Show(reviveCost);
		}

		/// <summary>
		/// Plays the player's level-failed animation and shows the retry or quit screen.
		/// isFreeLevel means a retry costs no energy.
		/// </summary>
		public void TriggerFailedUI(PlayerType playerType, PlayerController playerController, bool isFreeLevel)
		{
			HideCurrentScreen();

			m_state = UIState.Failed;
			SetHUDActive(false);

			playerController.TriggerLevelFailed();

			m_failedUIController.Show(playerType, isFreeLevel);
		}

		/// <summary>
		/// Starts the win ceremony; getFocusTarget gives the viewport point the ceremony's
		/// highlight closes on.
		/// </summary>
		public void TriggerSuccessUI(LocalDirector localDirector, int levelNumber, Func<Vector2> getFocusTarget)
		{
			HideCurrentScreen();

			m_state = UIState.Success;
			SetHUDActive(false);

			m_successView.gameObject.SetActive(true);
			m_successUIController.TriggerSuccessCeremony(localDirector, levelNumber, getFocusTarget);
		}

		public void SetVignetteActive(bool state)
		{
			if (m_objectVignette != null)
			{
				m_objectVignette.SetActive(state);
			}
		}

		#endregion

		#region Private Methods (Screens)

		/// <summary>
		/// Closes the current screen. The animated views (pause, boost selection) only start their
		/// hide animation and deactivate themselves when it ends.
		/// </summary>
		void HideCurrentScreen()
		{
			switch (m_state)
			{
				case UIState.Pause:
					if (m_pauseView.gameObject.activeSelf)
					{
						m_pauseView.Hide();
					}
					break;

				case UIState.Debug:
					m_debugMenu.gameObject.SetActive(false);
					break;

				case UIState.BoostSelection:
					if (m_boostSelectionView.gameObject.activeSelf)
					{
						m_boostSelectionView.Hide();
					}
					break;

				case UIState.Death:
					m_deathUIController.Hide();
					break;

				case UIState.Failed:
					m_failedUIController.Hide();
					break;

				case UIState.Success:
					m_successView.gameObject.SetActive(false);
					break;
			}

			m_state = UIState.None;
		}

		/// <summary>
		/// Closes the current screen and makes the pause or debug menu current. The level is
		/// paused unless one of the two already holds it paused, so switching between them does
		/// not pause it a second time.
		/// </summary>
		void ShowPausedScreen(UIState state)
		{
			bool wasPaused = m_state == UIState.Pause || m_state == UIState.Debug;
			HideCurrentScreen();

			m_state = state;
			if (!wasPaused)
			{
				m_pauseService.Pause();
			}
		}

		/// <summary>
		/// The top bar and the touch controls are shown for play and hidden for the screens that
		/// end or precede it. The touch controls follow the input manager's own mobile decision.
		/// </summary>
		void SetHUDActive(bool state)
		{
			m_topHUD.gameObject.SetActive(state);

			if (m_inputManager != null)
			{
				m_inputManager.SetHUDVisible(state && m_inputManager.IsMobile);
			}
		}

		void OnRetryFromPauseClicked()
		{
			if (m_levelController != null)
			{
				m_levelController.OnRetryFromPauseScreen();
			}
		}

		void OnQuitFromPauseClicked()
		{
			if (m_levelController != null)
			{
				m_levelController.OnQuitRequested();
			}
		}

		#endregion
	}
}
