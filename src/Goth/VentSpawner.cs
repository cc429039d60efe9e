/*
 * Keeps one vent for each spawner, created at initialisation. Triggers are passed to the vent, and
 * a respawn resets it, which only affects triggered vents.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class VentSpawner : ObstacleSpawner
    {
        private VentController m_spawnedVent = null;

        public VentSpawner()
        {

        }

        protected override void OnInitialise()
        {
            m_spawnedVent = m_obstacleFactory.CreateObstacle(transform, m_localDirector, m_importData) as VentController;
            ++m_totalSpawned;
        }

        public override void OnTriggered()
        {
            m_spawnedVent.OnTriggered();
        }

        public override void TriggerRespawn()
        {
            m_spawnedVent.Reset();
        }

    }
}
