/*
 * Holds one boost's static definition read from metadata. Deserialize pulls each field out of a
 * dictionary-shaped object by fixed key, and the boost type is derived from the ID rather than
 * stored. The type is read-only in practice, because Serialize writes nothing back.
 */
using CoreFramework;
using CoreFramework.Json;

namespace Goth
{
    public sealed class BoostData : IMetaDataSerializable
    {
        #region Constants

        /// <summary>
        /// Keys looked up in each boost's metadata entry; Deserialize reads every one of them
        /// through GetValueOrAssert.
        /// </summary>
        private const string k_keyID = "ID";
        private const string k_keyDescription = "DescriptionKey";
        private const string k_keyPremiumCost = "PremiumCost";
        private const string k_keyIconPrefab = "IconPrefab";
        private const string k_keyLevelUnlocked = "LevelUnlocked";
        private const string k_keyLocalisationKey = "LocalisationKey";
        private const string k_keyTutorialID = "TutorialID";

        #endregion // Constants

        #region Public properties

        /// <summary>
        /// Unlike the other properties this one has a public setter, and Deserialize derives
        /// m_boostType from whatever value it holds.
        /// </summary>
        public string m_id { get; set; }

        public BoostType m_boostType { get; private set; }

        public string m_descriptionKey { get; private set; }

        public int m_premiumCost { get; private set; }

        public string m_prefabPathIcon { get; private set; }

        public int m_levelUnlocked { get; private set; }

        public string m_localisationKey { get; private set; }

        public string m_tutorialID { get; private set; }

        #endregion // Public properties

        #region IMetaDataSerializable implementation

        public void Deserialize(object data)
        {
            var dictionary = data.AsDictionary();
            m_id = dictionary.GetValueOrAssert(k_keyID).AsString();
            // There is no separate key for the boost type: it comes from converting the ID string
            // with AsEnum, so each ID has to convert to a BoostType.
            m_boostType = m_id.AsEnum<BoostType>();
            m_descriptionKey = dictionary.GetValueOrAssert(k_keyDescription).AsString();
            m_premiumCost = dictionary.GetValueOrAssert(k_keyPremiumCost).AsInt();
            m_prefabPathIcon = dictionary.GetValueOrAssert(k_keyIconPrefab).AsString();
            m_levelUnlocked = dictionary.GetValueOrAssert(k_keyLevelUnlocked).AsInt();
            m_localisationKey = dictionary.GetValueOrAssert(k_keyLocalisationKey).AsString();
            m_tutorialID = dictionary.GetValueOrAssert(k_keyTutorialID).AsString();
        }

        public object Serialize()
        {
            // Writing boost definitions is not supported: this call logs an error and returns null
            // instead of a serialised object.
            UnityEngine.Debug.LogError("Boost data should not be serialised");
            return null;
        }

        #endregion // IMetaDataSerializable implementation
    }
}
