/*
 * Holds the metadata for one obstacle type, read from a JSON dictionary. It stores the prefab path
 * used to instantiate the obstacle and the delay a stomper waits at the bottom before it returns.
 */
using CoreFramework;
using CoreFramework.Json;
using System.Collections.Generic;

namespace Goth
{
    public sealed class ObstacleData : IMetaDataSerializable
    {
        public string m_id { get; set; }
        public string m_prefabPath { get; private set; }
        public float m_resetDelay { get; private set; }

        private const string k_keyPrefab = "Prefab";
        private const string k_keyGravity = "Gravity";
        private const string k_keyResetDelay = "ResetDelay";

        public ObstacleData()
        {

        }

        public object Serialize()
        {
            return null;
        }

        public void Deserialize(object data)
        {
            var dictionary = JsonWrapper.AsDictionary(data);
            // Prefab is required and asserted. ResetDelay is optional and falls back to 0 seconds.
            m_prefabPath = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(dictionary, k_keyPrefab));
            m_resetDelay = JsonWrapper.AsFloat(JsonWrapper.GetValueOrDefault(dictionary, k_keyResetDelay, 0.0f));
        }
    }
}
