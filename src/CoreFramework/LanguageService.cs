using TMPro;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// Decides the language the game shows: the device language when the project supports it
    /// (ProjectSettings), otherwise the default language. Its localisation tag names the localised
    /// text files, e.g. "Text/Master.English".
    /// </summary>
    public abstract class LanguageService : Service
    {
        #region Constants
        /// <summary>
        /// The language whose text files always exist; used when the device language is not
        /// supported or its files are missing.
        /// </summary>
        public const SystemLanguage k_defaultLanguage = SystemLanguage.English;

        private const string k_cyrillicFontPath = "Fonts/CyrillicFont";
        /// <summary>
        /// The Resources path ProjectSettings loads itself from.
        /// </summary>
        private const string k_projectSettingsPath = "ProjectSettings";
        #endregion

        #region Fields
        private TMP_FontAsset m_cyrillicFont = null;
        private bool m_cyrillicFontLoaded = false;
        #endregion

        #region Public Methods
        /// <summary>
        /// The suffix of the localised text files; by default the language's name, e.g. "French".
        /// </summary>
        public virtual string GetLocalisationTag()
        {
            return GetLanguage().ToString();
        }

        /// <summary>
        /// The replacement font for languages written in Cyrillic, or null for every other
        /// language, in which case callers keep the font their prefab has. The font is loaded
        /// from Resources the first time it is needed.
        /// </summary>
        public TMP_FontAsset GetCyrillicFont()
        {
            TMP_FontAsset font = null;
            if (IsCyrillic(GetLanguage()))
            {
                if (!m_cyrillicFontLoaded)
                {
                    m_cyrillicFontLoaded = true;
                    m_cyrillicFont = Resources.Load<TMP_FontAsset>(k_cyrillicFontPath);
                    if (m_cyrillicFont == null)
                    {
                        Debug.LogErrorFormat("Failed to load the Cyrillic font at '{0}'", k_cyrillicFontPath);
                    }
                }
                font = m_cyrillicFont;
            }
            return font;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The device language if ProjectSettings lists it as supported, else k_defaultLanguage.
        /// Without a ProjectSettings asset the device language is kept; TaggedResourceService then
        /// falls back to the default language's files where the device language has none.
        /// </summary>
        protected SystemLanguage GetLanguage()
        {
            SystemLanguage language = Application.systemLanguage;
            bool hasProjectSettings = Resources.Load<ProjectSettings>(k_projectSettingsPath) != null;
            if (hasProjectSettings && !ProjectSettings.IsLanguageSupported(language))
            {
                language = k_defaultLanguage;
            }
            return language;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Russian is the one Cyrillic language the game is localised in.
        /// </summary>
        private static bool IsCyrillic(SystemLanguage language)
        {
            return language == SystemLanguage.Russian;
        }
        #endregion
    }
}
