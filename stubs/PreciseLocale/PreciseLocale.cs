// Stand-in for the PreciseLocale plugin: the device's language and region, read from the machine's current culture.
using System.Globalization;

/// <summary>
/// Answers from CultureInfo.CurrentCulture: GetLanguage "es", GetRegion "MX", GetLanguageID "es_MX".
/// A culture without a region gives an empty region and the bare language as id; the invariant
/// culture (no locale set on the machine) reads as English.
/// </summary>
public static class PreciseLocale
{
    /// <summary>
    /// The two-letter ISO 639-1 language code, lower case (e.g. "en").
    /// </summary>
    public static string GetLanguage()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        if (culture.Name.Length == 0)
        {
            return "en";
        }
        return culture.TwoLetterISOLanguageName.ToLowerInvariant();
    }

    /// <summary>
    /// The region code, upper case: two letters (e.g. "BR") or a UN M.49 number (e.g. "419").
    /// </summary>
    public static string GetRegion()
    {
        string[] parts = CultureInfo.CurrentCulture.Name.Split('-', '_');
        for (int i = parts.Length - 1; i > 0; --i)
        {
            string part = parts[i];
            if ((part.Length == 2 && char.IsLetter(part[0]) && char.IsLetter(part[1]))
                || (part.Length == 3 && char.IsDigit(part[0]) && char.IsDigit(part[1]) && char.IsDigit(part[2])))
            {
                return part.ToUpperInvariant();
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Language and region joined by an underscore (e.g. "es_419"), or the language alone.
    /// </summary>
    public static string GetLanguageID()
    {
        string region = GetRegion();
        return region.Length == 0 ? GetLanguage() : GetLanguage() + "_" + region;
    }
}
