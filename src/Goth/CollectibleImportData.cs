/*
 * Per-placement settings read by the factory and by CollectibleSpawner.
 */
using UnityEngine;

namespace Goth
{
    public sealed class CollectibleImportData : MonoBehaviour
    {
        public SpawnTimeType m_spawnTime;
        public string m_id = "ID";
        public float m_delay = 0f;
        public float m_hideDelay = 0f;
    }
}
