/*
 * Holds one level's settings read from a metadata dictionary: objective targets, a colour per
 * light type, an optional first tutorial, a tutorial flag and an audio bank name. Values can only
 * come in through Deserialize, since most setters are private, and Serialize logs an error and
 * returns null. Missing optional keys fall back to defaults, but the objectives block is required
 * through GetValueOrAssert.
 */
using System.Collections.Generic;
using UnityEngine;
using CoreFramework;
using CoreFramework.Json;

namespace Goth
{
    public sealed class LevelData : IMetaDataSerializable
    {
        #region Properties
        /// <summary>
        /// Deserialize does not set this; it is the only property with a public setter, so the
        /// identifier has to be assigned from outside.
        /// </summary>
        public string m_id { get; set; }
        public bool m_objectiveEndLevel { get; private set; }
        public int m_objectiveTime { get; private set; }
        public int m_objectiveScore { get; private set; }
        public int m_objectiveCollect { get; private set; }

        public Dictionary<LightType, Color> m_colours { get; private set; }
        public string m_initialTutorial { get; private set; }

        public bool m_tutorialLevel { get; private set; }

        public string m_audioBankName { get; private set; }
        #endregion

        #region Functions
        public object Serialize()
        {
            Debug.LogError("LevelData should not be serialised");
            return null;
        }

        public void Deserialize(object data)
        {
            var result = data.AsDictionary();

            //colours
            m_colours = new Dictionary<LightType, Color>();
            // m_colours is reset to an empty dictionary just above, so a level with no Colour key
            // gets an empty map rather than null, and the colour loop in LevelFactory.CreateLevel
            // then does nothing.
            if (result.ContainsKey(k_keyColour))
            {
                var colourDictionary = result.GetValue(k_keyColour).AsDictionary();
                Dictionary<LightType, Color> colours = new Dictionary<LightType, Color>();
                foreach (var item in colourDictionary)
                {
                    var lightType = item.Key.AsEnum<LightType>();
                    var colour = item.Value.AsColor();
                    // Uses the indexer rather than Add, so two entries that convert to the same
                    // light type keep the later colour instead of throwing.
                    colours[lightType] = colour;
                }
                m_colours = colours;
            }

            // If the key is absent, m_initialTutorial is left unset.
            if (result.ContainsKey(k_keyInitialTutorial))
            {
                m_initialTutorial = result[k_keyInitialTutorial].AsString();
            }

            m_tutorialLevel = result.GetValueOrDefault(k_keyTutorialLevel, false).AsBool();

            // Levels that name no audio bank use Lobby.
            m_audioBankName = result.GetValueOrDefault(k_keyAudioBank, "Lobby").AsString();
            // Objectives
            {
                // A missing Objectives block asserts. Inside it, each key has its own default:
                // e.g. an Objectives value holding only Score 500 gives EndLevel true, Time 0,
                // Score 500 and Collect 0.
                var objectives = result.GetValueOrAssert(k_keyObjectives).AsDictionary();

                m_objectiveEndLevel = objectives.GetValueOrDefault("EndLevel", true).AsBool();
                m_objectiveTime = objectives.GetValueOrDefault("Time", 0).AsInt();
                m_objectiveScore = objectives.GetValueOrDefault("Score", 0).AsInt();
                m_objectiveCollect = objectives.GetValueOrDefault("Collect", 0).AsInt();
            }
        }
        #endregion

        #region KeyValues
        // Keys
        private const string k_keyObjectives = "Objectives";

        private const string k_keyColour = "Colour";

        private const string k_keyInitialTutorial = "InitialTutorial";

        private const string k_keyAudioBank = "AudioBank";
        private const string k_keyTutorialLevel = "TutorialLevel";
        #endregion
    }
}
