/*
 * Directs the landing scene. After all services are ready it caches them, loads the level-select
 * audio bank, plays the map music, creates dialog objects, works out whether this is a first
 * play-through and listens for the back button. It reports Ready once the PSDK is ready and starts
 * billing if needed. Pressing play either launches the intro level directly or routes to a pending
 * hotel tutorial or to the level select scene.
 */
namespace Goth
{
	using CoreFramework;
	using CoreFramework.Json;
	using UnityEngine;

	public sealed class LandingLocalDirector : LocalDirector
	{
		[SerializeField] private GameObject		m_playButton;
		[SerializeField] private GameObject		m_loadingIcon;

		private const int k_introLevel = 1;
		private const PlayerType k_introPlayerType = PlayerType.Mavis;

		private GothSceneService				m_sceneService;
		private FirstEncounterService			m_encounterService;
		private TutorialService					m_tutorialService;
		private AudioService					m_audioService;
		private AnalyticsService				m_analyticsService;
		private PsdkService						m_psdkService;
		private BackButtonService 				m_backButtonService;
		private bool							m_playPressed;
		private bool							m_firstPlayThrough;
		private AudioAdapter					m_musicTrack;

		public void OnPlayPressed()
		{
			// m_playPressed is never reset here, so only the first press does anything.
			if (m_playPressed == false)
			{
				m_playPressed = true;

				m_audioService.Play2DSound(AudioKeys.UI.k_buttonSelectPositive, 0);

				//Log Analytics
				m_analyticsService.LogParameter("missionID", "NA");
				m_analyticsService.LogParameter("missionName", "hotelOverview");
				m_analyticsService.LogParameter("missionType", "regular");
				m_analyticsService.LogParameter("UIAction", "click");
				string UIName = "play";
				m_analyticsService.LogParameter("UIName", UIName);
				// SceneIdentifiers.k_sceneLanding is the scene name, so UILocation becomes
				// "Landing" followed by "_play".
				string UILocation = string.Format("{0}_{1}", SceneIdentifiers.k_sceneLanding, UIName);
				m_analyticsService.LogParameter("UILocation", UILocation);
				m_analyticsService.LogParameter("UIType", "button");
				m_analyticsService.LogEvent("uiInteraction");

				// The level scene's director is initialised only in the callback that runs after
				// the scene switch, with zone and level both set to 1 and Mavis as the player.
				if (m_firstPlayThrough == true)
				{
					m_sceneService.SwitchToScene(SceneIdentifiers.k_sceneLevel, () =>
					{
						LevelLocalDirector levelDirector = FindObjectOfType<LevelLocalDirector>();
						levelDirector.Initialise(k_introLevel, k_introLevel, k_introPlayerType);
					}, true);
				}
				else
				{
					CheckTutorialProgress();
				}
			}
		}

		protected override void StartCustomInitialisationState()
		{
			m_sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;
			m_encounterService = GlobalDirector.Service<FirstEncounterService>();
			m_tutorialService = GlobalDirector.Service<TutorialService>();

			m_audioService = GlobalDirector.Service<AudioService>();
			m_analyticsService = GlobalDirector.Service<AnalyticsService>();
			m_psdkService = PsdkService.Instance;
			
			m_audioService.LoadAudioBank(AudioKeys.AudioBanks.k_levelSelect);
			m_musicTrack = m_audioService.Play2DSound(AudioKeys.Music.k_sagaMapMusic, (int)AudioChannels.Music);

			GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
			dialogService.CreateDialogObjects();

			// The intro level counts as unplayed when progression holds no entry for level 1.
			m_firstPlayThrough = GlobalDirector.Service<ProgressionService>().ProgressionData.m_levelData.ContainsKey(k_introLevel) == false;

			m_backButtonService = GlobalDirector.Service<BackButtonService>();
			m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;
		}

		protected override void UpdateCustomInitialisationState()
		{
			if (m_psdkService.PsdkReady == true)
			{
				// Ready is issued first; billing is then started only if the IAP service is not
				// yet initialised.
				m_fsm.ExecuteAction<DirectorFSM.Action>(DirectorFSM.Action.Ready);

				IAPService iapService = GlobalDirector.Service<IAPService>();
				
				if(iapService.IsInitialied() == false)
				{
					iapService.InitialiseBilling();
				}	
			}
		}

		protected override void UpdateAddServicesState()
		{
			if (m_serviceProvider.AllServicesReady() == true)
			{
				m_fsm.ExecuteAction<DirectorFSM.Action>(DirectorFSM.Action.StartCustomInitialisation);
			}
		}

		protected override void OnDirectorDispose()
		{
			if (m_musicTrack != null)
			{
				m_musicTrack.Stop();
				m_musicTrack = null;
			}

			if (m_audioService != null)
			{
				m_audioService.UnloadAudioBank(AudioKeys.AudioBanks.k_levelSelect);
				m_audioService = null;
			}

			// The base dispose runs after the music and the audio bank are released.
			base.OnDirectorDispose();
		}

		/// <summary>
		/// Tutorials are checked in order. With hotel tutorials 1, 2 and 3 all unseen, neither
		/// trigger fires and play goes to level select. With 1 seen and 2 unseen, tutorial 2 is
		/// triggered and no scene switch happens.
		/// </summary>
		private void CheckTutorialProgress()
		{
			//Check if Hotel Tutorial has not been played
			if (m_encounterService.IsEncountered("TutorialHotel1") && !m_encounterService.IsEncountered("TutorialHotel2"))
			{
				m_tutorialService.TriggerTutorial("TutorialHotel2");
			}
			// Check if Hotel Tutorial has not been completed
			else if (m_encounterService.IsEncountered("TutorialHotel2") && !m_encounterService.IsEncountered("TutorialHotel3"))
			{
				m_tutorialService.TriggerTutorial("TutorialHotel3");
			}
			else
			{
				m_sceneService.SwitchToScene(SceneIdentifiers.k_sceneLevelSelect);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
		}

		private void OnBackButtonPressed()
		{
			// Back presses during a scene transition are ignored.
			if (m_sceneService.IsTransitioning() == true)
			{
				return;
			}

			// Quitting needs confirmation; cancelling leaves the game running.
			DialogManager.Instance.ShowSelectDialog("Are you sure you want to quit?", (bool isConfirm) =>
			{
				if (isConfirm == true)
				{
					// Is confirm
					Application.Quit();
				}
			});
		}
	}
}
