/*
 * Holds one pool definition read from metadata: the prefab path to instantiate and how many
 * instances to create up front.
 */
using System.Collections.Generic;

using CoreFramework.Json;

namespace CoreFramework {
    public sealed class ObjectPoolData: IMetaDataSerializable {
        #region Keys
        private const string k_keyPrefabPath    = "Prefab";
        private const string k_keyDefaultAmount = "DefaultAmount";
        #endregion

        #region Properties
        public string m_id { get; set; }
        public string m_prefabPath     { get; private set; }
        public int    m_defaultAmount  { get; private set; }
        #endregion

        #region Serializable Methods
        public object Serialize() { return null; }

        public void Deserialize(object data) {
            var dictionary = JsonWrapper.AsDictionary(data);

            m_prefabPath    = dictionary.GetValueOrAssert<string, object>(k_keyPrefabPath).AsString ();
            // Prefab is read with GetValueOrAssert, while DefaultAmount falls back to 1 when the
            // key is absent.
            m_defaultAmount = dictionary.GetValueOrDefault<string, object>(k_keyDefaultAmount, 1).AsInt();
        }
        #endregion
    }
}
