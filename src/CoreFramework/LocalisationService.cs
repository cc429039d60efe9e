using System.Collections.Generic;
using CoreFramework.Json;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// Answers localised text by category and key. The texts come from one JSON strings file per
    /// language, loaded through TaggedResourceService with the language's tag ("Text/Master" with
    /// tag "English" reads "Text/Master.English", falling back to the default language's file).
    /// The file holds one object per category: {"Game":{"ButtonPlay":"Play",...},"Store":{...}}.
    /// </summary>
    public abstract class LocalisationService : Service
    {
        #region Constants
        /// <summary>
        /// Resources path of the strings file, without the language tag.
        /// </summary>
        private const string k_masterTextPath = "Text/Master";
        #endregion

        #region Fields
        private readonly Dictionary<string, Dictionary<string, string>> m_texts = new Dictionary<string, Dictionary<string, string>>();
        private bool m_textsLoaded = false;
        #endregion

        #region Service
        /// <summary>
        /// Loads the strings file for the current language, so texts are ready for the
        /// subclasses' own initialisation.
        /// </summary>
        public override void OnCompleteInitialisation()
        {
            base.OnCompleteInitialisation();

            LoadTexts();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The text for the key in the category ("Game", "Store", "Dialog" or "Decor"). A missing
        /// category or key logs a warning and gives the key itself, so the screen shows what is
        /// missing.
        /// </summary>
        public string GetLocalisedText(string category, string key)
        {
            if (!m_textsLoaded)
            {
                LoadTexts();
            }

            if (string.IsNullOrEmpty(key))
            {
                Debug.LogWarningFormat("LocalisationService: asked for an empty key in category '{0}'", category);
                return string.Empty;
            }

            Dictionary<string, string> categoryTexts;
            string text;
            if (category != null && m_texts.TryGetValue(category, out categoryTexts) && categoryTexts.TryGetValue(key, out text))
            {
                return text;
            }

            Debug.LogWarningFormat("LocalisationService: no text for key '{0}' in category '{1}'", key, category);
            return key;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reads the strings file once. A missing or unreadable file is logged (TaggedResourceService
        /// reports a file missing in every language) and leaves the texts empty.
        /// </summary>
        private void LoadTexts()
        {
            m_textsLoaded = true;
            m_texts.Clear();

            TextAsset textAsset = GlobalDirector.Service<TaggedResourceService>().LoadLocalisedTextAsset(k_masterTextPath);
            if (textAsset == null)
            {
                return;
            }

            Dictionary<string, object> root = JsonWrapper.ParseJsonFromTextAsset(textAsset) as Dictionary<string, object>;
            if (root == null)
            {
                Debug.LogErrorFormat("LocalisationService: '{0}' does not hold a JSON object of categories", textAsset.name);
                return;
            }

            foreach (KeyValuePair<string, object> category in root)
            {
                Dictionary<string, object> entries = category.Value as Dictionary<string, object>;
                if (entries == null)
                {
                    Debug.LogErrorFormat("LocalisationService: category '{0}' in '{1}' is not an object of texts", category.Key, textAsset.name);
                    continue;
                }

                Dictionary<string, string> categoryTexts = new Dictionary<string, string>(entries.Count);
                foreach (KeyValuePair<string, object> entry in entries)
                {
                    categoryTexts[entry.Key] = JsonWrapper.AsString(entry.Value) ?? string.Empty;
                }
                m_texts[category.Key] = categoryTexts;
            }
        }
        #endregion
    }
}
