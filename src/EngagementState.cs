/*
 * Stores the player's engagement assignment (GldVersion, VariantName and whether any assignment
 * was received) in PlayerPrefs. Every property reads or writes PlayerPrefs directly, so values
 * survive restarts. The other config classes use GldVersion to pick their options.
 */
using UnityEngine;

// This is a Singleton of sorts that holds data about the user's engagement state.
// Non-monobehaviour because we don't need any callbacks.
public class EngagementState
{
    private const int CURRENT_ENGAGEMENT_VERSION = 11;

    private const string HAS_ENGAGEMENT_INFO_KEY = "has_engagement_info";
    private const string GLD_VERSION_KEY = "gld_version";
    private const string VARIANT_NAME_KEY = "variant_name";
    private const string ENGAGEMENT_VERSION_KEY = "engagement_version";
    
    static EngagementState()
    {
        // A missing stored version reads as 0. On the first run, or after the constant is raised,
        // the stored assignment is deleted and the current version is stored, so each version
        // clears old data only once.
        if (CURRENT_ENGAGEMENT_VERSION > EngagementVersion)
        {
            PlayerPrefs.DeleteKey(HAS_ENGAGEMENT_INFO_KEY);
            PlayerPrefs.DeleteKey(GLD_VERSION_KEY);
            PlayerPrefs.DeleteKey(VARIANT_NAME_KEY);
            EngagementVersion = CURRENT_ENGAGEMENT_VERSION;
        }
        
    }
    
    public static void SetEngagementInfo(string gldVersion, string variantName)
    {
        // All three values are written together, so HasEngagementInfo becomes true only after a
        // version and variant are stored.
        GldVersion = gldVersion;
        VariantName = variantName;
        HasEngagementInfo = true;
    }

    public static bool ShouldExcludeUser()
    {
        // A player is excluded only when an assignment exists and its variant is "default". Before
        // any assignment, this returns false.
        return HasEngagementInfo && VariantName == "default";
    }

    public static bool HasEngagementInfo
    {
        get { return PlayerPrefs.GetInt(HAS_ENGAGEMENT_INFO_KEY, 0) != 0; }
        private set { PlayerPrefs.SetInt(HAS_ENGAGEMENT_INFO_KEY, value ? 1 : 0); }
    }

    public static string GldVersion
    {
        // Before any assignment this reads "default", which matches the fallback key in the config
        // tables.
        get { return PlayerPrefs.GetString(GLD_VERSION_KEY, "default"); }
        private set { PlayerPrefs.SetString(GLD_VERSION_KEY, value); }
    }

    public static string VariantName
    {
        get { return PlayerPrefs.GetString(VARIANT_NAME_KEY, "default"); }
        private set { PlayerPrefs.SetString(VARIANT_NAME_KEY, value); }
    }

    private static int EngagementVersion
    {
        get { return PlayerPrefs.GetInt(ENGAGEMENT_VERSION_KEY, 0); }
        set { PlayerPrefs.SetInt(ENGAGEMENT_VERSION_KEY, value); }
    }
}
