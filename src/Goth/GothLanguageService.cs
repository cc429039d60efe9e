/*
 * Turns the device language into the localisation tag the game uses. Spanish is split by a more
 * precise locale id, and Portuguese is always treated as Brazilian. A separate static table maps a
 * two-letter language identifier, plus a region, to a key from the supported-language enum. Any
 * identifier not in the table falls back to English.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class GothLanguageService : LanguageService
    {
        #region Private constants
        /// <summary>
        /// These are the only two precise Spanish locale ids that are recognised. Any other id
        /// reported for a Spanish system language falls through to the plain "Spanish" tag.
        /// </summary>
        const string k_languageIdLatinAmerica = "es_419";
        const string k_languageIdMexico = "es_MX";

        const string k_localisationCodeSpanishLatinAmerica = "SpanishLatinAmerica";
        const string k_localisationCodeSpanishMexican = "SpanishMexican";
        const string k_localisationCodePortugueseBrazilian = "PortugueseBrazilian";
        #endregion Private constants

        #region Public functions
        /// <summary>
        /// For a Spanish system language, the tag depends on the precise locale id. "es_419" gives
        /// "SpanishLatinAmerica" and "es_MX" gives "SpanishMexican". Portuguese always gives
        /// "PortugueseBrazilian", and every other language gives the SystemLanguage enum name, so
        /// SystemLanguage.French gives "French".
        /// </summary>
        public override string GetLocalisationTag()
        {
            string result = null;
            var systemLanguage = GetLanguage();
            switch(systemLanguage)
            {
                case SystemLanguage.Spanish:
                    {
                        string preciseLocaleLanguageId = PreciseLocale.GetLanguageID();
                        // The static string.Equals is an exact, case-sensitive ordinal comparison,
                        // so "es-MX" or "ES_MX" takes the generic Spanish branch.
                        if (string.Equals(preciseLocaleLanguageId, k_languageIdLatinAmerica))
                        {
                            result = k_localisationCodeSpanishLatinAmerica;
                        }
                        else if (string.Equals(preciseLocaleLanguageId, k_languageIdMexico))
                        {
                            result = k_localisationCodeSpanishMexican;
                        }
                        else
                        {
                            // This is the catch-all Spanish branch, which yields "Spanish", the
                            // enum name.
                            result = systemLanguage.ToString();
                        }
                        break;
                    }
                case SystemLanguage.Portuguese:
                    {
                        // No region check is made here, so every Portuguese device gets the
                        // Brazilian tag.
                        result = k_localisationCodePortugueseBrazilian;
                        break;
                    }
                default:
                    {
                        result = systemLanguage.ToString();
                        break;
                    }
            }

            return result;
        }
        #endregion Public functions
    }
}

/// <summary>
/// Static lookup from a language identifier plus a region identifier to a language key, independent
/// of the Unity SystemLanguage path above.
/// </summary>
public static class LocalisationLanguages
{
    /// <summary>
    /// The values are used only through ToString(), so the keys returned are these member names,
    /// such as "BrPortuguese".
    /// </summary>
    public enum SupportedLanguages
    {
        English = 0,
        UnitedKingdom,
        Australian,
        UnitedStates,
        French,
        German,
        Italian,
        Spanish,
        LatAmSpanish,
        Portuguese,
        BrPortuguese,
        Russian
    }

    public delegate string LanguageDelegate(string in_regionIdentifier);
    /// <summary>
    /// Keys are the language identifiers, matched with the dictionary's default case-sensitive
    /// comparer, so "EN" is not found. Each delegate receives the region, but only the "pt" entry
    /// uses it.
    /// </summary>
    public static readonly System.Collections.Generic.Dictionary<string, LanguageDelegate> k_supportedLanguages
        = new System.Collections.Generic.Dictionary<string, LanguageDelegate>()
    {
        {"en", delegate(string region) {
            return SupportedLanguages.English.ToString();
        }},
        {"fr", delegate(string region) {
            return SupportedLanguages.French.ToString();
        }},
        {"de", delegate(string region) {
            return SupportedLanguages.German.ToString();
        }},
        {"it", delegate(string region) {
            return SupportedLanguages.Italian.ToString();
        }},
        {"es", delegate(string region) {
            return SupportedLanguages.Spanish.ToString();
        }},
        {"pt", delegate(string region) {
            // Only the exact region "BR" selects Brazilian Portuguese. Any other region, including
            // null, which a C# string switch sends to default, gives plain Portuguese.
            switch(region)
            {
                case "BR":
                {
                    return SupportedLanguages.BrPortuguese.ToString();
                }
                default:
                {
                    return SupportedLanguages.Portuguese.ToString();
                }
            }
        }},
        {"ru", delegate(string region) {
            return SupportedLanguages.Russian.ToString();
        }},
    };

    /// <summary>
    /// For example, ("pt", "BR") gives "BrPortuguese", ("pt", "PT") gives "Portuguese", and ("ja",
    /// anything) gives "English". A null language identifier makes Dictionary.ContainsKey throw
    /// ArgumentNullException.
    /// </summary>
    public static string BuildLanguageKey(string in_languageIdentifier, string in_regionIdentifier)
    {
        string returnString = string.Empty;

        if (k_supportedLanguages.ContainsKey(in_languageIdentifier))
        {
            // The delegate already returns a string, so ToString() here returns the same text.
            returnString = k_supportedLanguages[in_languageIdentifier](in_regionIdentifier).ToString();
        }
        else
        {
            returnString = SupportedLanguages.English.ToString();
        }

        return returnString;
    }
}
