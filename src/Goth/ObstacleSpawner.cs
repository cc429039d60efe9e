/*
 * Spawns obstacles for one placement and limits how many exist. Initialise must be called first,
 * because it stores the director, the placement data and the factory, and it may spawn straight
 * away. Later spawns come from OnTriggered. Spawned obstacles that have a Health component are
 * tracked until they die.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public class ObstacleSpawner : AutoRespawn, ITriggerable
    {
        protected ObstacleImportData m_importData { get; private set; }
        protected int m_totalSpawned = 0;
        protected List<Health> m_currentSpawned { get; private set; }
        protected LocalDirector m_localDirector { get; private set; }
        protected ObstacleFactory m_obstacleFactory { get; private set; }

        public ObstacleSpawner()
        {
            m_currentSpawned = new List<Health>();
        }

        public void Initialise(LocalDirector localDirector, ObstacleImportData importData)
        {
            m_localDirector = localDirector;
            m_importData = importData;
            m_obstacleFactory = localDirector.GetFactory<ObstacleFactory>();

            OnInitialise();
        }

        public virtual void OnTriggered()
        {
            // m_maxSpawn limits spawns over the spawner's whole life, while m_maxAmount limits how
            // many are alive at once. With values of 3 and 1, one obstacle exists at a time and
            // three are spawned in total.
            if (m_totalSpawned < m_importData.m_maxSpawn &&
                m_currentSpawned.Count < m_importData.m_maxAmount)
            {
                var obstacle = m_obstacleFactory.CreateObstacle(transform, m_localDirector, m_importData);

                // Create event to remove when that obstacle dies
                var health = obstacle.m_view.gameObject.GetComponent<Health>();
                // Obstacles without Health still count toward the total, but they are never
                // tracked as alive.
                if (health != null)
                {
                    m_currentSpawned.Add(health);
                    health.OnDeath += OnObstacleDied;
                }

                ++m_totalSpawned;
            }
        }

        protected virtual void OnInitialise()
        {
            // Only instantiate on initialise if this obstacle is set up to spawn automatically
            if (m_importData.m_spawnTime == SpawnTimeType.OnCreation)
            {
                OnTriggered();
            }
        }

        protected void OnObstacleDied(Health.CauseOfDeath causeOfDeath)
        {
            // The cause of death is ignored. Every tracked obstacle at zero or less health is
            // removed, and the loop runs backwards so that RemoveAt does not skip entries.
            for (int i = m_currentSpawned.Count - 1; i >= 0; --i)
            {
                if (m_currentSpawned[i].CurrentHealth <= 0)
                {
                    m_currentSpawned[i].OnDeath -= OnObstacleDied;
                    m_currentSpawned.RemoveAt(i);
                }
            }
        }
    }
}
