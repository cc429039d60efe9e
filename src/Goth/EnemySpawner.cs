/*
 * Spawns pooled enemies at one spawn point and tracks the live ones. Initialise builds a pool
 * whose creation callback asks EnemyFactory for enemies. OnTriggered takes an item, places it,
 * revives it, registers it with PauseService and listens for its death. OnEnemyDied scores and
 * releases dead enemies, Update culls by camera distance, and TriggerRespawn releases everything
 * for trigger and on-screen spawners. Initialise must run before OnTriggered or TriggerRespawn,
 * because both read m_enemyData.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth {
    public sealed class EnemySpawner : AutoRespawn, ITriggerable {
        const string k_poolName = "EnemySpawnerPool";
        const float k_cullBuffer = 2.5f;

        [SerializeField] Pool<EnemyPoolItem> m_pool;

        readonly List<EnemyPoolItem> m_currentSpawned = new List<EnemyPoolItem>();
        readonly Vector3 k_dynamicLocalSpawnOffset = new Vector3(0, -0.5f, 0);
        readonly Vector3 k_staticLocalSpawnOffset = new Vector3(0, -0.65625f, 0);
        /// <summary>
        /// Half-extents of the camera-centred box inside which enemies are kept active; CullEnemies
        /// adds k_cullBuffer for enemies that are already active.
        /// </summary>
        readonly Vector2 k_cullDistance = new Vector2(18, 14);

        EnemySpawnImportData m_enemyData;
        EnemyFactory m_enemyFactory;
        ScoreService m_scoreService;
        PauseService m_pauseService;

        Transform m_spawnerContainer;
        Transform m_cameraTransform;

        int m_totalSpawned;

        public void Initialise(LocalDirector localDirector, Transform spawnerContainer, LevelController levelController, EnemySpawnImportData enemyData) {
            m_spawnerContainer = spawnerContainer;
            m_scoreService = localDirector.GetService<ScoreService>();
            m_pauseService = localDirector.GetService<PauseService>();
            m_enemyFactory = localDirector.GetFactory<EnemyFactory>();
            m_enemyData = enemyData;
            m_cameraTransform = levelController.GetCamera().transform;
            // Pool capacity equals m_maxAmount, the same cap OnTriggered puts on live enemies. The
            // creation callback reads m_enemyFactory and m_spawnerContainer, which are set above.
            m_pool = new Pool<EnemyPoolItem>(
                k_poolName,
                enemyData.m_maxAmount,
                false,
                BuildEnemyPooledItemCreationFunc(localDirector, levelController, enemyData),
                transform);

            if (m_enemyData.m_spawnTime == SpawnTimeType.OnScreen) OnTriggered();
        }

        public void OnTriggered() {
            // Example: maxSpawn 3 with maxAmount 1 allows three spawns in all, one at a time, each
            // after the previous enemy has died and left the list.
            if (m_totalSpawned >= m_enemyData.m_maxSpawn) return;
            if (m_currentSpawned.Count >= m_enemyData.m_maxAmount) return;

            EnemyPoolItem spawned = m_pool.GetItem() as EnemyPoolItem;
            if (spawned == null) return;

            spawned.m_gameObject.SetActive(true);

            // Move to spawn position
            MoveEnemyToSpawn(spawned.m_gameObject.transform);

            m_currentSpawned.Add(spawned);
            // Items are reused after death, so each spawn subscribes to OnDeath again and restores
            // health.
            spawned.m_health.OnDeath += OnEnemyDied;
            spawned.m_health.Revive();
            m_pauseService.AddPausable(spawned.m_controller, spawned.m_gameObject);
            m_totalSpawned++;
        }

        public override void TriggerRespawn() {
            // Other spawn times keep their live enemies and spawn count. These two release every
            // enemy and restart the count at zero, looping backwards over the list.
            if (m_enemyData.m_spawnTime == SpawnTimeType.OnTrigger || m_enemyData.m_spawnTime == SpawnTimeType.OnScreen) {
                m_totalSpawned = 0;
                for (int i = m_currentSpawned.Count - 1; i >= 0; i--) {
                    m_currentSpawned[i].m_health.OnDeath -= OnEnemyDied;
                    m_currentSpawned[i].m_gameObject.SetActive(false);
                    m_currentSpawned[i].ReturnToPool();
                    m_pauseService.RemovePausable(m_currentSpawned[i].m_controller);
                }
                m_currentSpawned.Clear();
            }

            if (m_enemyData.m_spawnTime == SpawnTimeType.OnScreen) {
                for (int i = 0, count = m_currentSpawned.Count; i < count; i++) {
                    m_currentSpawned[i].m_health.Revive();
                    m_currentSpawned[i].m_controller.m_character.Reset();
                    MoveEnemyToSpawn(m_currentSpawned[i].m_gameObject.transform);
                }
                // OnScreen spawners spawn their first enemy again straight away, as in Initialise.
                OnTriggered();
            }
        }

        protected override void Update() {
            base.Update();
            CullEnemies();
        }

        Action<EnemyPoolItem, Dictionary<string, object>> BuildEnemyPooledItemCreationFunc(LocalDirector localDirector, LevelController levelController, EnemySpawnImportData enemyData) {
            // Used as the pool's creation callback. It builds an enemy with the factory, stores
            // the controller as the item's component and leaves the object inactive until
            // OnTriggered.
            return (pooledItem, data) => {
                EnemyController controller = m_enemyFactory.CreateEnemy(localDirector, levelController, enemyData);
                object[] components = new object[] { controller };
                pooledItem.Initialise(controller.m_view.gameObject, m_spawnerContainer, components);
                // An optional PoolContainer entry reparents the object while keeping its world
                // position.
                Transform poolContainer = (Transform)DictionaryUtils.GetValueOrDefault(data, "PoolContainer", null);
                if (poolContainer != null)
                    pooledItem.m_gameObject.transform.SetParent(poolContainer, true);
                pooledItem.m_gameObject.SetActive(false);
            };
        }

        void OnEnemyDied(Health.CauseOfDeath causeOfDeath) {
            // The handler receives only a cause of death, so it scans for every live enemy at zero
            // or less health. The backwards loop keeps RemoveAt from skipping entries.
            for (int i = m_currentSpawned.Count - 1; i >= 0; i--) {
                if (m_currentSpawned[i].m_health.CurrentHealth > 0) continue;

                m_scoreService.AddScore(m_currentSpawned[i].m_model.m_score);
                m_currentSpawned[i].m_health.OnDeath -= OnEnemyDied;
                m_pool.ReturnToPool(m_currentSpawned[i]);
                m_pauseService.RemovePausable(m_currentSpawned[i].m_controller);
                m_currentSpawned.RemoveAt(i);
            }
        }

        void CullEnemies() {
            Vector3 distance;
            foreach (PooledItem spawned in m_currentSpawned) {
                distance = m_cameraTransform.position - spawned.m_gameObject.transform.position;
                // An active enemy switches off at or beyond 20.5 units horizontally or 16.5
                // vertically from the camera, but an inactive one switches back on only inside 18
                // and 14. Example: at dx 19, an active enemy stays on and an inactive one stays
                // off.
                bool isOffscreen = spawned.m_gameObject.activeSelf ?
                    Mathf.Abs(distance.x) >= (k_cullDistance.x + k_cullBuffer) || Mathf.Abs(distance.y) >= (k_cullDistance.y + k_cullBuffer) :
                    Mathf.Abs(distance.x) >= k_cullDistance.x || Mathf.Abs(distance.y) >= k_cullDistance.y;
                spawned.m_gameObject.SetActive(!isOffscreen);
            }
        }

        void MoveEnemyToSpawn(Transform enemyTransform) {
            // Static, flying, blocker, bonus-switch and shooting archetypes sit at local y
            // -0.65625; every other archetype sits at -0.5.
            switch (m_enemyData.m_archetype) {
                case EnemyArchetype.StaticEnemy:
                case EnemyArchetype.StaticSpikedEnemy:
                case EnemyArchetype.FlyingEnemy:
                case EnemyArchetype.FlyingPatrollingEnemy:
                case EnemyArchetype.BlockerEnemy:
                case EnemyArchetype.BonusSwitch:
                case EnemyArchetype.ShootingEnemy:
                    enemyTransform.localPosition = k_staticLocalSpawnOffset;
                    break;
                default:
                    enemyTransform.localPosition = k_dynamicLocalSpawnOffset;
                    break;
            }
        }
    }
}
