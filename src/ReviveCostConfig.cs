/*
 * Chooses revive pricing (a maximum, a base and an increment) by GldVersion. There is no "default"
 * entry, so any other version, including the "default" read before an assignment, gets
 * "reviveCostA".
 */
using System.Collections.Generic;
using Goth;

public class ReviveCostConfig
{
    public class RevivePrice
    {
        public int? ReviveCostMax = 7;
        public int? ReviveCostBase = 3;
        public int? ReviveCostIncremental = 1;
    }

    /// <summary>
    /// Overwritten on each call, so it only holds the last result and is not used as a cache.
    /// </summary>
    private static RevivePrice smReviveCost = null;

    private static readonly Dictionary<string, RevivePrice> smOptions = new Dictionary<string, RevivePrice>
    {
        { "reviveCostA", new RevivePrice {ReviveCostMax = 7, ReviveCostBase = 3, ReviveCostIncremental = 1} },           
        { "reviveCostB", new RevivePrice {ReviveCostMax = 5, ReviveCostBase = 1, ReviveCostIncremental = 1} },           
        { "reviveCostC", new RevivePrice {ReviveCostMax = 3, ReviveCostBase = 3, ReviveCostIncremental = 0} }
    };

    public static RevivePrice GetReviveCost()
    {
        if (smOptions.ContainsKey(EngagementState.GldVersion))
        {
            // Returns the table's shared instance, so changes to its fields carry into later
            // calls.
            smReviveCost = smOptions[EngagementState.GldVersion];
        }
        else
        {
            smReviveCost = smOptions["reviveCostA"];    
        }
        return smReviveCost;
    }
}
