/*
 * Directs a gameplay level. It registers the level's local services and factories and loads three
 * audio banks, then waits for Initialise, which a scene-switch callback calls with the zone, level
 * and player type and which starts preloading the level prefab. The update loop then preloads
 * pooled objects, builds the level with time frozen and initialises it before reporting Ready. A
 * restart notification reloads the active scene and initialises the new director with the same
 * settings.
 */
namespace Goth
{
	using CoreFramework;
	using CoreFramework.Json;
	using UnityEngine;
	using UnityEngine.SceneManagement;

	public sealed class LevelLocalDirector : LocalDirector
	{
		/// <summary>
		/// Raised from Initialise each time a level is set up, restarts included.
		/// </summary>
		public static event System.Action OnMissionStarted;

		private int m_zoneNumber;
		private int m_levelNumber;
		private string m_levelPrefabName;
		private GothAudioService m_audioService;
		private NotificationService m_notificationService;
		private GothPooledObjectsService m_pooledObjectsService;
		private CorgiFactory m_corgiFactory;
		private LevelFactory m_levelFactory;
		private LevelController m_levelController;
		/// <summary>
		/// Copied from m_levelNumber only when the level controller reports that it has
		/// initialised, and used as the level to reload on restart.
		/// </summary>
		private int m_levelToLoad;
		private PlayerType m_playerType = PlayerType.Mavis;

		public PlayerType Character
		{
			get { return m_playerType; }
		}

		protected override void OnRegisteringLocalServices()
		{
			// Services
			m_serviceProvider.RegisterService<CollectibleService>();
			m_serviceProvider.RegisterService<LevelTimeService>();
			m_serviceProvider.RegisterService<ObjectivesService>();
			m_serviceProvider.RegisterService<PauseService>();
			m_serviceProvider.RegisterService<ScoreService>();

			// Factories
			m_factoryProvider.RegisterFactory<AssistantFactory>();
			m_factoryProvider.RegisterFactory<BoostFactory>();
			m_factoryProvider.RegisterFactory<CollectibleFactory>();
			m_corgiFactory = m_factoryProvider.RegisterFactory<CorgiFactory>();
			m_factoryProvider.RegisterFactory<EnemyFactory>();
			m_levelFactory = m_factoryProvider.RegisterFactory<LevelFactory>();
			m_factoryProvider.RegisterFactory<ObstacleFactory>();
			m_factoryProvider.RegisterFactory<PlatformFactory>();
			m_factoryProvider.RegisterFactory<PlayerFactory>();
			m_factoryProvider.RegisterFactory<ProjectileFactory>();
			m_factoryProvider.RegisterFactory<TriggerFactory>();

			m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
			m_audioService.LoadAudioBank(AudioKeys.AudioBanks.k_level);
			m_audioService.LoadAudioBank(AudioKeys.AudioBanks.k_enemy);
			m_audioService.LoadAudioBank(AudioKeys.AudioBanks.k_genericCharacter);

			m_pooledObjectsService = GlobalDirector.Service<PooledObjectsService>() as GothPooledObjectsService;
		}

		protected override void OnDirectorDispose()
		{
			if (m_audioService != null)
			{
				m_audioService.UnloadAudioBank(AudioKeys.AudioBanks.k_level);
				m_audioService.UnloadAudioBank(AudioKeys.AudioBanks.k_enemy);
				m_audioService.UnloadAudioBank(AudioKeys.AudioBanks.k_genericCharacter);
				m_audioService = null;
			}

			if (m_notificationService != null)
			{
				m_notificationService.RemoveObserver(OnRestartLevel);
				m_notificationService = null;
			}

			// Pools are cleared only while the global director is still alive.
			if (GlobalDirector.IsDisposed() == false)
			{
				m_pooledObjectsService.Clear();
			}
		}

		protected override void UpdateAddServicesState()
		{
			if (m_serviceProvider.AllServicesReady() == true)
			{
				m_fsm.ExecuteAction<DirectorFSM.Action>(DirectorFSM.Action.StartCustomInitialisation);
			}
		}

		/// <summary>
		/// Nothing happens until the level factory has preloaded, which needs Initialise to have
		/// been called first. Pooled-object preloading is then started once, guarded by
		/// PreLoadingData, and waited for.
		/// </summary>
		protected override void UpdateCustomInitialisationState()
		{
			// Factories.
			if (m_levelFactory.PreLoadedData == true)
			{
				if (m_pooledObjectsService.PreLoadedData == true)
				{
					// CreateLevel runs on any update where the corgi factory is not creating a
					// level, and the time scale stays at 0 until the created level is initialised
					// on a later update.
					if (m_corgiFactory.CreatingLevel == false)
					{
						//Pause game until level is created
						Time.timeScale = 0.0f;
						CreateLevel();
					}
					else if (m_corgiFactory.CreatedLevel == true)
					{
						m_levelController.Initialise();
						Time.timeScale = 1.0f;
						m_fsm.ExecuteAction<DirectorFSM.Action>(DirectorFSM.Action.Ready);
					}
				}
				else if (m_pooledObjectsService.PreLoadingData == false)
				{
					StartCoroutine(m_pooledObjectsService.PreloadData());
				}
			}
		}

		protected override void StartInitialisedState()
		{
			// Add observers.
			m_notificationService = GlobalDirector.Service<NotificationService>();
			m_notificationService.AddObserver(GothNotifications.k_restartLevel, OnRestartLevel);
		}

		public void Initialise(int zoneNumber, int levelNumber, PlayerType playerType)
		{
			m_playerType = playerType;
			m_zoneNumber = zoneNumber;
			m_levelNumber = levelNumber;
			m_levelPrefabName = GlobalDirector.Service<ProgressionService>().GetLevelPrefabName(levelNumber);
			StartCoroutine(m_levelFactory.PreloadData(m_levelPrefabName, m_playerType));

			OnMissionStarted.SafeInvoke();
		}

		private void CreateLevel()
		{
			// A previous level controller is disposed before a new one is created.
			if (m_levelController != null)
			{
				DisposeLevel();
			}

			m_levelController = m_levelFactory.CreateLevel(this, m_zoneNumber, m_levelNumber, m_levelPrefabName, m_playerType);
			m_levelController.OnLevelInitialised += () =>
				{
					m_levelToLoad = m_levelNumber;
				};
			
			m_pooledObjectsService.CreateCustomPools(this, m_levelController);
		}

		private void DisposeLevel()
		{
			if (m_levelController != null)
			{
				m_levelController.Dispose();
				m_levelController = null;
			}
		}

		private void OnRestartLevel(Notification notification)
		{
			// Removing the observer first keeps a second restart notification from triggering
			// another reload.
			m_notificationService.RemoveObserver(OnRestartLevel);

			GothSceneService sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;
			// The callback runs in the reloaded scene, so it finds the new director and passes it
			// this director's zone, last initialised level and player type.
			sceneService.SwitchToScene(SceneManager.GetActiveScene().name, () =>
			{
				LevelLocalDirector levelDirector = (LevelLocalDirector)FindObjectOfType(typeof(LevelLocalDirector));
				levelDirector.Initialise(m_zoneNumber, m_levelToLoad, m_playerType);
			}, true);
		}
	}
}
