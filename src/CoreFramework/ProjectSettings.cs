/*
 * Exposes the project's language settings from a ScriptableObject asset, which must sit in a
 * Resources folder under the name "ProjectSettings"; the static accessors load it on first use and
 * cache it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
    [CreateAssetMenu(fileName = "ProjectSettings", menuName = "ProjectSettings", order = 100)]
    public sealed class ProjectSettings : ScriptableObject
    {
        #region Private Static
        [SerializeField] 
        private SystemLanguage m_language = SystemLanguage.English;

        [SerializeField] 
        private List<SystemLanguage> m_supportedLanguages = new List<SystemLanguage>();
        
        static ProjectSettings Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = Resources.Load("ProjectSettings") as ProjectSettings;
                    // On a failed load the cache stays null, so the next access retries, and
                    // GetLanguage or IsLanguageSupported then throw a NullReferenceException.
                    if (s_instance == null)
                    {
                        Debug.LogError("Failed to load ProjectSettings");
                    }
                }
                return s_instance;
            }
        }
        #endregion

        #region Public Static
        public static SystemLanguage GetLanguage()
        {
            return Instance.m_language;
        }
        
        public static bool IsLanguageSupported(SystemLanguage language)
        {
            // Linear search over the serialized list; an empty list means no language counts as
            // supported, not even the default English.
            return Instance.m_supportedLanguages.Contains(language);
        }
        #endregion

        #region Private Variables
        static ProjectSettings  s_instance = null;
        #endregion
    }
}
