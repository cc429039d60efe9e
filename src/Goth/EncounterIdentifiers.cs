namespace Goth
{
    /// <summary> Public identifiers used to validate calling encounters from controllers and such.
    /// Easier to track and use for expansions.
    /// </summary>
    public static class EncounterIdentifiers
    {
        /// <summary>
        /// Encounter names; callers compare against these strings, so each must stay unique.
        /// </summary>
        public const string k_encounterAgeGate = "AgeGate";
        public const string k_encounterAdLootBox = "AdLootBox";
        public const string k_encounterKeyLootBox = "KeyLootBox";
        public const string k_encounterPremiumLootBox = "PremiumLootBox";
        public const string k_encounterPurchasePremiumCurrency = "PurchasePremiumCurrency";
        public const string k_encounterLevel = "Level";
        public const string k_encounterStarterPackIAP = "StarterPackIAP";
    }
}
