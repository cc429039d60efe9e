/*
 * Loads language-specific TextAssets from Resources by appending a language tag to a base path,
 * falling back to the application's default language when the requested one is missing.
 */
using UnityEngine;

namespace CoreFramework 
{
    public sealed class TaggedResourceService : Service
    {
        private const string k_tagFormat = ".{0}";

        public TaggedResourceService() {}

        public TextAsset LoadLocalisedTextAsset(string filePath) 
        {
            // Uses the current tag from the LanguageService obtained through GlobalDirector.
            return LoadLocalisedTextAsset(filePath, GlobalDirector.Service<LanguageService>().GetLocalisationTag());
        }

        public TextAsset LoadLocalisedTextAsset(string filePath, string languageTag) 
        {
            TextAsset textAsset = null;
            string resourcePath = string.Empty;
            // k_tagFormat adds a dot and the tag: base path "Text/Master" with tag "de" becomes
            // "Text/Master.de".
            resourcePath = filePath + string.Format(k_tagFormat, languageTag);
            textAsset = Resources.Load<TextAsset>(resourcePath);
            
            if (textAsset == null) 
            {
                // The recursion stops here: the retry below always passes the default tag, so a
                // second miss lands in this branch, logs an error and returns null.
                if (string.Equals(languageTag, LanguageService.k_defaultLanguage.ToString())) 
                {
                    Debug.LogError(string.Format("Failed to load text asset at '{0}' for the application default language '{1}'", 
                        filePath, 
                        LanguageService.k_defaultLanguage.ToString()));
                }
                else 
                {
                    Debug.LogWarning(string.Format("Could not find mastertext for language '{0}' - trying default language", languageTag));
                    textAsset = LoadLocalisedTextAsset(filePath, LanguageService.k_defaultLanguage.ToString());
                }
            }

            return textAsset;
        }
        
    }
}
