/*
 * Keeps one crusher for each spawner. It is built from the factory when the spawner initialises.
 * Triggers are passed to its drop, and a respawn resets it after the base respawn logic has run.
 */
using CoreFramework;

namespace Goth
{
    public sealed class CrusherSpawner : ObstacleSpawner
    {
        private CrusherController m_spawnedCrusher = null;

        public CrusherSpawner()
        {

        }

        protected override void OnInitialise()
        {
            m_spawnedCrusher = m_obstacleFactory.CreateObstacle(transform, m_localDirector, m_importData) as CrusherController;
            ++m_totalSpawned;
        }

        public override void OnTriggered()
        {
            m_spawnedCrusher.OnTriggerDrop();
        }

        public override void TriggerRespawn()
        {
            base.TriggerRespawn();
            m_spawnedCrusher.Reset();
        }
    }
}
