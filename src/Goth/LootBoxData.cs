/*
 * Describes one loot box loaded from metadata: its cost in keys, its premium cost and a list of
 * weighted contents entries. GetRandomizedItem draws one entry, using each entry's weight as its
 * chance.
 */
using CoreFramework;
using CoreFramework.Json;
using System.Collections.Generic;

namespace Goth
{
    public sealed class LootBoxData : IMetaDataSerializable
    {
        #region Enums
        /// <summary>
        /// The numeric values are explicit, so reordering members keeps their numbers.
        /// </summary>
        public enum LootBoxItem
        {
            None = 0,

            Grind       = 1,
            Premium     = 2,

            BoostSeeker = 3,
            BoostHoover = 4,
            BoostHealth = 5,

            Energy      = 6,
            InfiniteEnergy   = 7,

            Key         = 8,
            Boost       = 9,
        }
        #endregion Enums


        #region Private constants

        private const string k_keyKeysCost = "KeysCost";
        private const string k_keyPremiumCost = "PremiumCost";
        private const string k_keyContents = "Contents";
        #endregion Private constants

        #region Public properties
        public string m_id { get; set; }

        public int m_keysCost { get; private set; }

        public int m_premiumCost { get; private set; }

        public List<LootBoxContentsData> m_contents { get; private set; }
        #endregion Public properties

        #region IMetaDataSerializable implementation

        /// <summary>
        /// This is read-only metadata: serializing only logs an error and returns null.
        /// </summary>
        public object Serialize()
        {
            UnityEngine.Debug.LogError("Loot box data should not be serialized");

            return null;
        }

        public void Deserialize(object data)
        {
            Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);

            // Either cost defaults to 0 when its key is absent, whereas "Contents" is required.
            m_keysCost = JsonWrapper.AsInt(dictionary.GetValueOrDefault(k_keyKeysCost, 0));
            m_premiumCost = JsonWrapper.AsInt(dictionary.GetValueOrDefault(k_keyPremiumCost, 0));

            var contentsArray = JsonWrapper.AsArrayOfSerializables<LootBoxContentsData>(dictionary.GetValueOrAssert(k_keyContents));
            m_contents = new List<LootBoxContentsData>(contentsArray);
        }

        #endregion IMetaDataSerializable implementation

        #region Public functions

        /// <summary>
        /// Asks for a single weighted pick from the contents and returns the first element of the
        /// result.
        /// </summary>
        public LootBoxContentsData GetRandomizedItem()
        {
            List<LootBoxContentsData> weightedResults = m_contents.GetWeightedRandomItemsFromList(1, GetItemWeight);

            return weightedResults.GetFirst();
        }

        /// <summary>
        /// The index argument is ignored; an entry's weight alone decides its chance.
        /// </summary>
        float GetItemWeight(LootBoxContentsData item, int index)
        {
            return item.m_weight;
        }

        #endregion Public functions
    }
}
