/*
 * Parses one page of pool definitions, a JSON object whose keys become pool IDs and whose values
 * are each deserialized into an ObjectPoolData.
 */
using System.Collections.Generic;
using UnityEngine;
using CoreFramework.Json;

namespace CoreFramework {
    public sealed class ObjectPoolPageData: IMetaDataSerializable {
        #region Properties
        public string m_id { get; set; }
        public Dictionary<string, ObjectPoolData> m_objectData { get; private set; }
        #endregion

        #region Serializable Methods
        public object Serialize() { return null; }

        public void Deserialize(object data) {
            // Reuses the dictionary and empties it, so deserializing again replaces the earlier
            // contents instead of merging with them.
            if(m_objectData == null) {
                m_objectData = new Dictionary<string, ObjectPoolData>();
            } else {
                m_objectData.Clear();
            }

            var dictionary = JsonWrapper.AsDictionary(data);

            foreach(var keyValuePair in dictionary) {
                var key = keyValuePair.Key;
                // A repeated key keeps the first definition and only logs a warning.
                if(m_objectData.ContainsKey(key)) {
                    Debug.LogWarningFormat("Object pool page already contains a pool definition for '{0}'", key);
                    continue;
                }

                var poolData = keyValuePair.Value.AsSerializable<ObjectPoolData>();
                m_objectData.Add(key, poolData);
            }
        }
        #endregion
    }
}
