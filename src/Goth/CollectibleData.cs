/*
 * Holds the metadata for one collectible, filled from a JSON-derived dictionary by Deserialize;
 * Serialize returns null, so data only flows in. Visual and Type must be present because they are
 * read through GetValueOrAssert, while the flags, score, timer and radius fall back to false or
 * zero. A currency item is always created, and it is filled from the same payload only when a
 * CurrencyID key exists.
 */
using CoreFramework;
using CoreFramework.Json;
using System.Collections.Generic;

namespace Goth
{
    public sealed class CollectibleData : IMetaDataSerializable
    {
        private const string k_keyVisual = "Visual";
        private const string k_keyUnique = "Unique";
        private const string k_keySparkles = "Sparkles";
        private const string k_keyScore = "Score";
        private const string k_keyType = "Type";
        private const string k_keyTimer = "Timer";
        private const string k_keyRadius = "Radius";

        #region Public Properties

        /// <summary>
        /// Unlike the other properties this has a public setter, and Deserialize never assigns it,
        /// so it stays null unless set from outside.
        /// </summary>
        public string m_id { get; set; }
        public string m_prefabPath { get; private set; }
        public CurrencyItem m_currencyItem { get; private set; }

        public bool m_unique { get; private set; }
        public bool m_sparkles { get; private set; }
        public int m_score { get; private set; }
        public string m_type { get; private set; }
        public float m_timer { get; private set; }
        public float m_radius { get; private set; }

        #endregion

        #region Public Methods

        public object Serialize()
        {
            // Non-intended, as we currently have no code-driven means of serializing data.
            return null;
        }

        public void Deserialize(object data)
        {
            Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);

            // Properties
            m_prefabPath = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(dictionary, k_keyVisual));
            m_unique = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(dictionary, k_keyUnique, false));
            m_sparkles = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(dictionary, k_keySparkles, false));
            m_score = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(dictionary, k_keyScore, 0));
            m_type = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(dictionary, k_keyType));
            m_timer = JsonWrapper.AsFloat(JsonWrapper.GetValueOrDefault(dictionary, k_keyTimer, 0f));
            m_radius = JsonWrapper.AsFloat(JsonWrapper.GetValueOrDefault(dictionary, k_keyRadius, 0f));

            // Created even when there is no currency entry, so readers always get a non-null,
            // unfilled item.
            m_currencyItem = new CurrencyItem();
            if (dictionary.ContainsKey("CurrencyID"))
            {
                // Receives the whole payload rather than a nested object, so the currency fields
                // sit at the same level as Visual and Type.
                m_currencyItem.Deserialize(data);
            }
        }

        #endregion
    }
}
