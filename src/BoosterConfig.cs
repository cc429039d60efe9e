/*
 * Looks up premium prices for the Seeker, Hoover and HP boosters by the player's GldVersion,
 * falling back to the "default" entry. GetPremiumCostForBoosterType picks one field from a price
 * record that GetBoostersPremiumCost resolves on the first call and caches in a static. Later
 * calls reuse that record, so a GldVersion change later in the same run does not change prices.
 */
using System.Collections.Generic;
using Goth;
using UnityEngine;

public class BoosterConfig
{
    private struct BoosterPrice
    {
        public int Hoover;
        public int HP;
        public int Seeker;
    }

    /// <summary>
    /// Null until the first lookup, then holds the resolved price record for the rest of the
    /// process.
    /// </summary>
    private static BoosterPrice? smBoosterPremiumCost = null;

    private static readonly Dictionary<string, BoosterPrice> smOptions = new Dictionary<string, BoosterPrice>
    {
        { "default", new BoosterPrice {Hoover = 1, HP = 1, Seeker = 1} }
    };

    private static BoosterPrice GetBoostersPremiumCost()
    {
        if (!smBoosterPremiumCost.HasValue)
        {
            if (smOptions.ContainsKey(EngagementState.GldVersion))
            {
                smBoosterPremiumCost = smOptions[EngagementState.GldVersion];
            }
            else
            {
                smBoosterPremiumCost = smOptions["default"];
            }
        }

        return smBoosterPremiumCost.Value;
    }

    public static int GetPremiumCostForBoosterType(BoostType boostType)
    {
        var boostPrice = GetBoostersPremiumCost();
        switch (boostType)
        {
            case BoostType.Seeker:
                return boostPrice.Seeker;
            case BoostType.Hoover:
                return boostPrice.Hoover;
            case BoostType.HP:
                return boostPrice.HP;
        }
        // Reached only for a BoostType other than these three, which costs 0.
        Debug.LogError("Wrong Booster Type Passed!, returning 0!!");
        return 0;
    }
}
