/*
 * Holds energy rules: which levels cost energy, the refill interval, and a cap chosen by
 * GldVersion.
 */
using System.Collections.Generic;

public class EnergyConfig
{
    private static readonly Dictionary<string, int> smOptions = new Dictionary<string, int>
    {
        {"default",5 },
        {"energyMechanismB", 10 },
        {"energyMechanismC", 20 }
        
    };

    public static bool DoesLevelRequireEnergy(int levelNumber)
    {
        // Levels 0 to 4 are free; energy is needed from level 5 on.
        return levelNumber >= 5;
    }
    
    public static int GetEnergyRefillRate()
    {
        return 900; // 15 minutes
    }
    
    public static int GetEnergyCap()
    {
        // The cap is looked up on every call without caching, so it follows GldVersion as soon as
        // that changes.
        if (smOptions.ContainsKey(EngagementState.GldVersion))
        {
            return smOptions[EngagementState.GldVersion];
        }
        return smOptions["default"];
    }
}
