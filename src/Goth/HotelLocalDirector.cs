/*
 * Directs the hotel scene. Registration links music muting to audio pause and resume, loads the
 * hotel audio bank, starts the lobby music and registers the hotel factory. Once all services are
 * ready it preloads hotel data and creates dialog objects. It then polls until the data is loaded
 * and builds the hotel scene controller from the scene's camera, UI and FX controllers. When
 * initialised it picks at most one tutorial intro, and the back button leaves for level select
 * when allowed.
 */
namespace Goth
{
	using CoreFramework;
	using CoreFramework.Json;
	using UnityEngine;

	public sealed class HotelLocalDirector : LocalDirector
	{
		private AnalyticsService	m_analyticsService;
		private GothAudioService	m_audioService;
		private HotelDataService	m_hotelDataService;
		private HotelFactory		m_hotelFactory;
		private HotelSceneController	m_hotelSceneController;
		private AudioAdapter		m_musicTrack;
		private bool				m_transitioning;

		/// <summary>
		/// int.MinValue marks that no intro tutorial has been chosen yet.
		/// </summary>
		private int					m_desiredTutorialIntroCeremony = int.MinValue;

		protected override void OnRegisteringLocalServices()
		{
			m_analyticsService = GlobalDirector.Service<AnalyticsService>();

			m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
			m_audioService.OnAudioPaused += OnAudioPaused;
			m_audioService.OnAudioResume += OnAudioResume;
			m_audioService.LoadAudioBank(AudioKeys.AudioBanks.k_hotelDecoration);
			m_musicTrack = m_audioService.Play2DSound(AudioKeys.Music.k_hotelLobbyMusic, (int)AudioChannels.Music);

			m_hotelDataService = GlobalDirector.Service<HotelDataService>();
			m_hotelFactory = m_factoryProvider.RegisterFactory<HotelFactory>();
		}

		protected override void UpdateAddServicesState()
		{
			if (m_serviceProvider.AllServicesReady() == true)
			{
				m_fsm.ExecuteAction<DirectorFSM.Action>(DirectorFSM.Action.StartCustomInitialisation);
			}
		}

		protected override void StartCustomInitialisationState()
		{
			StartCoroutine(m_hotelFactory.PreloadData(m_hotelDataService));

			GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
			dialogService.CreateDialogObjects();
		}

		protected override void UpdateCustomInitialisationState()
		{
			if (m_hotelFactory.PreLoadedData == true)
			{
				HotelCameraController cameraController = FindObjectOfType<HotelCameraController>();
				HotelUIController uiController = FindObjectOfType<HotelUIController>();
				HotelFXController fxController = FindObjectOfType<HotelFXController>();

				m_hotelSceneController = m_hotelFactory.CreateHotel(this, uiController, fxController, cameraController);

				m_fsm.ExecuteAction<DirectorFSM.Action>(DirectorFSM.Action.Ready);
			}
		}

		protected override void StartInitialisedState()
		{
			base.StartInitialisedState();

			TutorialService tutorialService = GlobalDirector.Service<TutorialService>();
			FirstEncounterService firstEncounterService = GlobalDirector.Service<FirstEncounterService>();

			// Each tutorial from 2 to 5 that has started is offered as the intro; if more than one
			// has started, the lowest index is kept and each later call logs an error.
			for (int i = 2; i <= 5; i++)
			{
				if (tutorialService.HasTutorialStarted(i) == true)
				{
					SetIntroTutorial(i);
				}
			}
			
			// This is needed because destructable tutorial only works at the hotel.
			if (firstEncounterService.IsEncountered("TutorialHotel5") == true
				&& firstEncounterService.IsEncountered("TutorialHotel6") == false)
			{
				SetIntroTutorial(6);
				tutorialService.TriggerTutorial("TutorialHotel6");	// To set the dialog flag.
			}

			// Without a chosen intro the hotel starts normally; otherwise it starts with that
			// tutorial's ceremony.
			if (m_desiredTutorialIntroCeremony == int.MinValue)
			{
				m_hotelSceneController.Initialise();
			}
			else
			{
				m_hotelSceneController.InitialiseWithTutorial(m_desiredTutorialIntroCeremony);
			}
		}

		protected override void OnDirectorDispose()
		{
			if (m_musicTrack != null)
			{
				m_musicTrack.Stop();
			}

			if (m_audioService != null)
			{
				m_audioService.UnloadAudioBank(AudioKeys.AudioBanks.k_hotelDecoration);

				m_audioService.OnAudioResume -= OnAudioResume;
				m_audioService.OnAudioPaused -= OnAudioPaused;

				// Clearing the reference makes a repeated dispose skip the unload and the
				// unsubscribe.
				m_audioService = null;
			}
		}

		public void OnBackButton()
		{
			// The interaction is logged on every press, even when the exit below is refused;
			// UILocation comes out as hotel_zoneSelect.
			m_analyticsService.LogParameter("missionID", "NA");
			m_analyticsService.LogParameter("missionName", "hotelRenovation");
			m_analyticsService.LogParameter("missionType", "regular");
			m_analyticsService.LogParameter("UIAction", "click");
			string UIName = "zoneSelect";
			m_analyticsService.LogParameter("UIName", UIName);
			string UILocation = string.Format("{0}_{1}", "hotel", UIName);
			m_analyticsService.LogParameter("UILocation", UILocation);
			m_analyticsService.LogParameter("UIType", "button");
			m_analyticsService.LogEvent("uiInteraction");

			if (m_transitioning == false && m_hotelSceneController.AllowExit == true)
			{
				// Clear any queued tutorials. Hotel 4 intro and 5 need to be cleared
				// just in case we go back before ever playing them.
				TutorialService tutorialService = GlobalDirector.Service<TutorialService>();
				tutorialService.SetReadyToContinueTutorial(4, false);
				tutorialService.SetReadyToContinueTutorial(5, false);

				// Setting the flag before the scene switch makes further presses during the
				// transition do nothing beyond logging.
				m_transitioning = true;

				m_analyticsService.LogParameter("hotelAction", "hotelLeave");
				m_analyticsService.LogEvent("hotelAction");

				GothSceneService sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;
				sceneService.SwitchToScene(SceneIdentifiers.k_sceneLevelSelect);
			}
		}

		public void SetIntroTutorial(int tutorialIndex)
		{
			// Only the first call takes effect; the index passed to any later call is logged as an
			// error and dropped.
			if (m_desiredTutorialIntroCeremony == int.MinValue)
			{
				m_desiredTutorialIntroCeremony = tutorialIndex;
			}
			else
			{
				Debug.LogErrorFormat("Hotel is already set to use hotel intro: '{0}'", tutorialIndex);
			}
		}

		/// <summary>
		/// Pause and resume mute or unmute only the lobby track, and only if it was started.
		/// </summary>
		private void OnAudioPaused()
		{
			if (m_musicTrack != null)
			{
				m_musicTrack.Mute();
			}
		}

		private void OnAudioResume()
		{
			if (m_musicTrack != null)
			{
				m_musicTrack.Unmute();
			}
		}
	}
}
