/*
 * Gives the starting premium currency for the player's GldVersion. Any version not in the table
 * gets the "default" count.
 */
using System.Collections.Generic;

public class CurrencyConfig
{
    /// <summary>
    /// Cached after the first call, so a later change of GldVersion within the run does not change
    /// it.
    /// </summary>
    private static int? smInitialPremiumCurrencyCount = null;

    private static readonly Dictionary<string, int> smOptions = new Dictionary<string, int>
    {
        {"default", 25},
        {"startingDiamondsA", 25},
        {"startingDiamondsB", 20},
        {"startingDiamondsC", 15}
    };
   
    public static int GetInitialPremiumCurrencyCount()
    {
        if (!smInitialPremiumCurrencyCount.HasValue)
        {
            if (smOptions.ContainsKey(EngagementState.GldVersion))
            {
                // For example, "startingDiamondsB" gives 20.
                smInitialPremiumCurrencyCount = smOptions[EngagementState.GldVersion];
            }
            else
            {
                smInitialPremiumCurrencyCount = smOptions["default"];
            }
        }

        return smInitialPremiumCurrencyCount.Value;
    }
}
