/*
 * Keeps one stomper for each spawner, created at initialisation whatever the spawn time. It also
 * places a footprint object at the stomper's offset destination. Triggers are passed to the
 * stomper's drop and respawns to its reset.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class StomperSpawner : ObstacleSpawner
    {
        // prefabs
        private const string k_prefabPathStomperFootprint = "Prefabs/Obstacles/Stomper/StomperFootprint";

        private StomperController m_spawnedStomper = null;

        public StomperSpawner()
        {

        }

        protected override void OnInitialise()
        {
            m_spawnedStomper = m_obstacleFactory.CreateObstacle(transform, m_localDirector, m_importData) as StomperController;
            ++m_totalSpawned;

            // spawn footprint (for collider size and position)
            GameObject obstacleFootprint = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathStomperFootprint, transform);
            // Uses the destination after the tile collider offset has been applied, so the
            // footprint matches where the stomper lands.
            obstacleFootprint.transform.position = m_spawnedStomper.m_destination;
        }

        public override void OnTriggered()
        {
            m_spawnedStomper.OnTriggerDrop();
        }

        public override void TriggerRespawn()
        {
            base.TriggerRespawn();
            m_spawnedStomper.Reset();
        }
    }
}
