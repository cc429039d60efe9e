/*
 * Serialized per-spawner settings that EnemySpawner reads: when to spawn, which archetype,
 * waypoints with wait timers, an initial delay, triggerable objects and a facing direction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Goth {
    public sealed class EnemySpawnImportData : MonoBehaviour {
        public SpawnTimeType m_spawnTime;
        public EnemyArchetype m_archetype;
        public List<string> m_waypointNames = new List<string>();

        /// <summary>
        /// m_maxAmount caps live enemies and sizes the pool, while m_maxSpawn caps spawns until a
        /// respawn resets the count.
        /// </summary>
        public int m_maxAmount = 1;
        public int m_maxSpawn = 1;

        public Vector3[] m_waypoints;
        public float[] m_waitTimers;
        public float m_initialDelay;

        public string m_triggerablesPrefix = string.Empty;
        public List<GameObject> m_triggerableObjects = new List<GameObject>();
        public Direction m_direction = Direction.Left;
    }
}
