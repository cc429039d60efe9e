using System.Collections.Generic;

/// <summary>
/// Chooses the first-level setup (a level name suffix and a daily reward flag) for the player's
/// GldVersion. Any version not in the table gets "default".
/// </summary>
public class FirstLevelVariationsConfig
{
    public class FirstLevelVariation
    {
        /// <summary>
        /// Appended to the first level's name. For example, "level1Tuned" adds "_B", and the other
        /// entries add nothing.
        /// </summary>
        public string LevelNameSuffix = string.Empty;
        public bool? DailyRewardAvaliable = false;
    }

    /// <summary>
    /// Overwritten on every call, so it only ever holds the last result.
    /// </summary>
    private static FirstLevelVariation smFirstLevelVariation = null;
    
    public static FirstLevelVariation GetFirstLevelVariation()
    {
        if (smOptions.ContainsKey(EngagementState.GldVersion))
        {
            // Returns the table's shared instance, so changing its fields changes what later calls
            // return.
            smFirstLevelVariation = smOptions[EngagementState.GldVersion];
        }
        else
        {
            smFirstLevelVariation = smOptions["default"];    
        }

        return smFirstLevelVariation;
    }

    private static readonly Dictionary<string, FirstLevelVariation> smOptions = new Dictionary<string, FirstLevelVariation>
    {
        { "default", new FirstLevelVariation
        {
            LevelNameSuffix = string.Empty,
            DailyRewardAvaliable = false
        }},  
        { "level1Current", new FirstLevelVariation
        {
            LevelNameSuffix = string.Empty,
            DailyRewardAvaliable = false
        }},          
        { "level1Tuned", new FirstLevelVariation
        {
            LevelNameSuffix = "_B",
            DailyRewardAvaliable = false
        }},     
        { "level1CurrentDaily", new FirstLevelVariation
        {
            LevelNameSuffix = string.Empty,
            DailyRewardAvaliable = false
        }}
    };
}
