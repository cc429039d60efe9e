/*
 * A mystery box metadata record read from a dictionary. It holds the hits needed to empty the box,
 * whether every hit spawns, and the spawnable names with their selection weights.
 */
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;

namespace Goth
{
    public sealed class MysteryBoxData : IMetaDataSerializable
    {
        private const string k_keyHitRequired = "HitRequired";
        private const string k_keySpawnOnHit = "SpawnOnHit";
        private const string k_keySpawnables = "Spawnables";

        public string m_id { get; set; }
        public int m_hitRequired { get; private set; }
        public bool m_spawnOnHit { get; private set; }
        public Dictionary<string, float> m_spawnables { get; private set; }

        public object Serialize()
        {
            return null;
        }

        public void Deserialize(object data)
        {
            var dataDict = data.AsDictionary();

            // HitRequired defaults to 1 and SpawnOnHit to true; Spawnables has no default and is
            // asserted to be present.
            m_hitRequired = dataDict.GetValueOrDefault(k_keyHitRequired, 1).AsInt();
            m_spawnOnHit = dataDict.GetValueOrDefault(k_keySpawnOnHit, true).AsBool();
            m_spawnables = dataDict.GetValueOrAssert(k_keySpawnables).AsDictionary<string, float>();
        }
    }
}
