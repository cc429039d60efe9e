/*
 * Directs the level-select scene. It registers the level-select factory, and once services are
 * ready it starts preloading, creates dialog objects, loads the level-select audio bank and gives
 * the highlight service this scene's camera. When preloading finishes it builds the level-select
 * controller and starts it in one of three modes before reporting Ready.
 */
namespace Goth
{
	using CoreFramework;
	using CoreFramework.Json;
	using UnityEngine;

	public sealed class LevelSelectLocalDirector : LocalDirector
	{
		[SerializeField] private Camera m_camera;

		private LevelSelectFactory				m_levelSelectFactory;
		private bool							m_forceZoneCompleteCeremonyStart;
		private bool							m_triggerZoneCompleteCeremonyEnd;
		private int								m_targetZoneUnlocked;
		private GothAudioService				m_audioService;
		private bool							m_enteringFromLevel = false;

		private void Awake()
		{
		}

		protected override void OnRegisteringLocalServices()
		{
			m_levelSelectFactory = m_factoryProvider.RegisterFactory<LevelSelectFactory>();
		}

		protected override void OnDirectorDispose()
		{
			if (m_audioService != null)
			{
				m_audioService.UnloadAudioBank(AudioKeys.AudioBanks.k_levelSelect);
				m_audioService = null;
			}
		}

		protected override void OnDirectorResume()
		{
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
			StartCoroutine(m_levelSelectFactory.PreloadData());

			GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
			dialogService.CreateDialogObjects();

			m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
			m_audioService.LoadAudioBank(AudioKeys.AudioBanks.k_levelSelect);

			ObjectHighlightService objectHighlightService = GlobalDirector.Service<ObjectHighlightService>();
			objectHighlightService.SetMainCamera(m_camera);
		}

		protected override void UpdateCustomInitialisationState()
		{
			if (m_levelSelectFactory.PreLoadedData == true)
			{
				LevelSelectUIController uiController = FindObjectOfType<LevelSelectUIController>();
				LevelSelectCameraController cameraController = FindObjectOfType<LevelSelectCameraController>();

				LevelSelectController controller = m_levelSelectFactory.CreateLevelSelect(this, uiController, cameraController);

				// The zone-unlock outro takes priority over the debug intro, which takes priority
				// over a normal start. The flags are read only here, so the setters below must run
				// before preloading finishes to have any effect.
				if(m_triggerZoneCompleteCeremonyEnd == true)
				{
					controller.StartWithZoneUnlockCeremonyOutro(m_targetZoneUnlocked);
				}
				else if (m_forceZoneCompleteCeremonyStart == true)
				{
					controller.DebugStartWithZoneUnlockCeremonyIntro();
				}
				else
				{
					controller.Start(m_enteringFromLevel);
				}
				
				m_fsm.ExecuteAction<DirectorFSM.Action>(DirectorFSM.Action.Ready);
			}
		}

		protected override void StartInitialisedState()
		{
		}

		public void DebugTriggerZoneCompleteCeremony()
		{
			m_forceZoneCompleteCeremonyStart = true;
		}

		/// <summary>
		/// Records the zone passed in and marks the unlock ceremony outro to play when the
		/// controller is created.
		/// </summary>
		public void TriggerZoneCompleteCeremonyEnd(int targetZone)
		{
			m_triggerZoneCompleteCeremonyEnd = true;
			m_targetZoneUnlocked = targetZone;
		}

		/// <summary>
		/// This flag is passed to the controller's normal start.
		/// </summary>
		public void SetEnteringFromLevel()
		{
			m_enteringFromLevel = true;
		}
	}
}
