/*
 * Holds one weighted entry of a loot box: the item type, how many are given and its selection
 * weight, read from a JSON dictionary. All three keys are required through GetValueOrAssert.
 * Serialize returns null, so data only flows in from JSON.
 */
using CoreFramework.Json;
using System.Collections.Generic;

namespace Goth
{
    public sealed class LootBoxContentsData : ISerializable
    {
        #region Private constants
        private const string k_keyItemType = "ItemType";
        private const string k_keyWeight = "Weight";
        private const string k_keyCount = "Count";

        private const float k_defaultWeight = 0.5f;
        #endregion Private constants

        #region Public properties

        public int m_count { get; private set; }

        public float m_weight { get; private set; }

        public LootBoxData.LootBoxItem m_itemType { get; private set; }

        #endregion Public properties

        #region ISerializable implementation

        public object Serialize()
        {
            return null;
        }

        public void Deserialize(object data)
        {
            Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);

            m_weight = JsonWrapper.AsFloat(dictionary.GetValueOrAssert(k_keyWeight));
            m_count = JsonWrapper.AsInt(dictionary.GetValueOrAssert(k_keyCount));
            // ItemType is converted to a LootBoxData.LootBoxItem by the JSON wrapper's enum
            // conversion.
            m_itemType = JsonWrapper.AsEnum<LootBoxData.LootBoxItem>(dictionary.GetValueOrAssert(k_keyItemType));
        }

        #endregion ISerializable implementation
    }
}
