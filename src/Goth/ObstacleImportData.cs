/*
 * Holds the settings for one placement on a level object. These cover when and how its obstacle
 * spawns, its movement target and timings, and the spawn limits that the spawner and the
 * controllers read.
 */
using UnityEngine;

namespace Goth
{
    public class ObstacleImportData : MonoBehaviour
    {
        public SpawnTimeType m_spawnTime;
        public ObstacleArchetype m_archetype;
        public Direction m_direction;
        public int m_width;
        public int m_height;
        public string m_destinationName;
        public Vector3 m_destination = Vector3.zero;
        public float m_duration;
        public ObstacleBehaviour m_behaviour;
        public float m_delay;
        public float m_chargeTime;
        public float m_activeTime;
        public float m_inactiveTime;
        public float m_force;
        public float m_initialDelay;
        /// <summary>
        /// Both limits default to one obstacle.
        /// </summary>
        public int m_maxSpawn = 1;
        public int m_maxAmount = 1;
        public bool m_ignoreCheckpointAreas;
    }
}
