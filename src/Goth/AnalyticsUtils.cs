/*
 * Supplies the parameter schema and formatting helpers for analytics events. It holds a
 * parameter-name list per event, a fallback value for each known parameter name, and functions
 * that build mission IDs, mission names, purchase content strings, item names and JSON payloads.
 * k_eventNameToParams ties each event name to its list. The private IAPType-to-name table is
 * shared by ConstructIAPContentsString and both GetItemName overloads, so purchases and loot box
 * items report the same names. Mission IDs and names both use a zone derived from the level number
 * at 20 levels per zone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

namespace Goth
{
    public static class AnalyticsUtils
    {
        /// <summary>
        /// Parameter names each analytics event carries, one array per event. Every array except
        /// k_removeUsersParams includes characterName, the hard and soft currency, keys and stamina
        /// balances, userLevel, userScore and userXP. k_eventNameToParams looks these arrays up by
        /// event name.
        /// </summary>
        public static readonly string[]
            k_achievementParams = new string[] { "achievementID", "achievementName", "characterName", "hardCurrencyBalance", "impressionTrigger", "isTutorial", "keysBalance", "missionID", "missionName", "softCurrencyBalance", "staminaBalance", "userLevel", "userScore", "userXP" },
            k_hotelActionParams = new string[] { "characterName", "hardCurrencyBalance", "hotelAction", "isTutorial", "keysBalance", "softCurrencyBalance", "staminaBalance", "userLevel", "userScore", "userXP" },
            k_hotelLevelParams = new string[] { "characterName", "hardCurrencyBalance", "hotelLevel", "isTutorial", "keysBalance", "softCurrencyBalance", "staminaBalance", "userLevel", "userScore", "userXP" },
            k_levelUpParams = new string[] { "characterName", "hardCurrencyBalance", "keysBalance", "levelUpName", "missionID", "missionName", "missionType", "softCurrencyBalance", "staminaBalance", "userLevel", "userScore", "userXP" },
            k_missionCompleteParams = new string[] { "boostSelected", "characterName", "checkPointID", "hardCurrencyBalance", "hpBalance", "keyAvailable", "keysBalance", "isTutorial", "missionID", "missionName", "missionType", "missionStartedType", "objectiveOne", "objectiveOneTarget", "objectiveTwo", "objectiveTwoTarget", "projectilesCollected", "projectilesUsed", "softCurrencyBalance", "staminaBalance", "userLevel", "userScore", "userXP" },
            k_missionFailedParams = new string[] { "boostSelected", "characterName", "checkPointID", "deathLocation", "deathType", "hardCurrencyBalance", "hpBalance", "isTutorial", "keyAvailable", "keysBalance", "missionID", "missionName", "missionType", "missionStartedType", "objectiveOne", "objectiveOneTarget", "objectiveTwo", "objectiveTwoTarget", "projectilesCollected", "projectilesUsed", "reviveCost", "softCurrencyBalance", "staminaBalance", "userLevel", "userScore", "userXP" },
            k_missionAbandonedParams = new string[] { "boostSelected", 
                                                    "characterName", 
                                                    "checkPointID", 
                                                    "hardCurrencyBalance", 
                                                    "hpBalance", 
                                                    "isTutorial", 
                                                    "keyAvailable", 
                                                    "keysBalance", 
                                                    "missionID", 
                                                    "missionName", 
                                                    "missionType", 
                                                    "missionStartedType", 
                                                    "objectiveOne", 
                                                    "objectiveOneTarget", 
                                                    "objectiveTwo", 
                                                    "objectiveTwoTarget", 
                                                    "projectilesCollected", 
                                                    "projectilesUsed", 
                                                    "softCurrencyBalance", 
                                                    "staminaBalance", 
                                                    "userLevel", 
                                                    "userScore", 
                                                    "userXP" },
            k_missionStartedParams = new string[] { "boostSelected", "characterName", "checkPointID", "hpBalance", "hardCurrencyBalance", "isTutorial", "keysBalance", "missionID", "missionName", "missionType", "missionStartedType", "objectiveOne", "objectiveOneTarget", "objectiveTwo", "objectiveTwoTarget", "reviveCost", "reviveType", "softCurrencyBalance", "staminaBalance", "userLevel", "userScore", "userXP" },
            k_rvWatchedParams = new string[] { "characterName", "hardCurrencyBalance", "keysBalance", "missionID", "missionName", "missionType", "rvOrigin", "rvType", "softCurrencyBalance", "staminaBalance", "userLevel", "userScore", "userXP" },
            k_shopClicksParams = new string[] { "buttonID", "buttonSource", "buttonValue", "characterName", "hardCurrencyBalance", "keysBalance", "locationSource", "missionID", "missionName", "missionType", "softCurrencyBalance", "staminaBalance", "shopName", "shopID", "shopType", "userLevel", "userScore", "userXP" },
            k_shopEnteredParams = new string[] { "buttonSource", "characterName", "hardCurrencyBalance", "keysBalance", "locationSource", "missionID", "missionName", "missionType", "shopName", "shopID", "shopType", "softCurrencyBalance", "staminaBalance", "userLevel", "userScore", "userXP" },
            k_transactionParams = new string[] { "characterName", "hardCurrencyBalance", "impressionTrigger", "isInitiator", "isTutorial", "keysBalance", "locationSource", "missionID", "missionName", "shopID", "shopName", "shopType", "softCurrencyBalance", "staminaBalance", "transactionServer", "userLevel", "userScore", "userXP" },
            k_tutorialStepParams = new string[] { "characterName", "hardCurrencyBalance", "keysBalance", "missionID", "missionName", "missionType", "softCurrencyBalance", "staminaBalance", "stepType", "tutorialName", "tutorialStepID", "tutorialStepName", "userLevel", "userScore", "userXP" },
            k_uiInteractionParams = new string[] { "characterName", "hardCurrencyBalance", "keysBalance", "missionID", "missionName", "missionType", "softCurrencyBalance", "staminaBalance", "UIAction", "UILocation", "UIName", "UIType", "userLevel", "userScore", "userXP" },
            k_removeUsersParams = new string[] { "excludeUser" };

        /// <summary>
        /// Returns a boxed fallback for a parameter name: "NA" for identifier and name fields,
        /// false for the two flags, 0 for counts, balances and targets, and "NULL" for a few
        /// optional shop and revive fields. The returned type therefore varies with the name
        /// (string, bool or int). A name with no case logs a warning and also gets "NULL".
        /// </summary>
        public static object GetDefaultValue(string paramName)
        {
            switch (paramName)
            {
                case "boostSelected":
                case "characterName":
                case "levelUpName":
                case "missionID":
                case "missionType":
                case "missionStartedType":
                case "missionName":
                case "objectiveOne":
                case "objectiveTwo":
                case "shopID":
                    return "NA";

                case "isTutorial":
                case "isInitiator":
                    return false;

                // These come back as a boxed int, so userLevel yields 0 rather than the string
                // "0".
                case "hardCurrencyBalance":
                case "softCurrencyBalance":
                case "staminaBalance":
                case "hotelLevel":
                case "hpBalance":
                case "keyAvailable":
                case "keysBalance":
                case "checkPointID":
                case "userXP":
                case "userLevel":
                case "userScore":
                case "objectiveOneTarget":
                case "objectiveTwoTarget":
                case "projectilesCollected":
                case "projectilesUsed":
                case "rvImpression":
                    return 0;

                // This group returns the string "NULL", a second string sentinel kept apart from
                // the "NA" group above.
                case "reviveType":
                case "shopName":
                case "shopType":
                case "mysteryBoxDiscovered":
                case "transactionServer":
                    return "NULL";

                default:
                    Debug.LogWarning( "Unhandled parameter name: " + paramName );
                    return "NULL";
            }
        }

        /// <summary>
        /// Maps each analytics event name to its parameter array; the key "missionCompleted" maps
        /// to k_missionCompleteParams. An unlisted event name makes the indexer throw
        /// KeyNotFoundException and TryGetValue return false.
        /// </summary>
        public static readonly Dictionary<string, string[]> k_eventNameToParams = new Dictionary<string, string[]>()
		{
			{ "achievement",        k_achievementParams },
			{ "hotelAction",        k_hotelActionParams },
			{ "hotelLevel",         k_hotelLevelParams },
			{ "levelUp",            k_levelUpParams },
			{ "missionAbandoned",   k_missionAbandonedParams },
			{ "missionCompleted",   k_missionCompleteParams },
			{ "missionFailed",      k_missionFailedParams },
			{ "missionStarted",     k_missionStartedParams },
			{ "rvWatched",          k_rvWatchedParams },
			{ "shopClicks",         k_shopClicksParams },
			{ "shopEntered",        k_shopEnteredParams },
			{ "transaction",        k_transactionParams },
			{ "tutorialStep",       k_tutorialStepParams },
			{ "uiInteraction",      k_uiInteractionParams },
			{ "removeUsers",        k_removeUsersParams }
		};

        /// <summary>
        /// Analytics name for each purchasable type. A miss is handled per caller:
        /// ConstructIAPContentsString and GetItemName(IAPType) fall back to the enum name.
        /// GetItemName(LootBoxItem) uses the indexer, but only with keys present here.
        /// </summary>
        static readonly Dictionary<IAPType, string> k_iapTypeNames = new Dictionary<IAPType, string>()
        {
            { IAPType.Grind,            "coins" }, 
            { IAPType.Premium,          "gems" },
            { IAPType.NoAds,            "noAds" },
            { IAPType.BoostHP,          "boostHp" },
            { IAPType.BoostHoover,      "boostCoinHoover" },
            { IAPType.BoostSeeker,      "boostSeekerBug" },
            { IAPType.Energy,           "stamina" },
            { IAPType.InfiniteEnergy,   "minUnlimitedEnergy" },
            { IAPType.CharacterHank,    "hank" },
            { IAPType.CharacterWendy,   "wendy" },
            { IAPType.CharacterPedro,   "pedro" },
        };

        #region Helper
        /// <summary>
        /// Zones hold 20 levels each: levels 1–20 give zone 1 and levels 21–40 give zone 2. Integer
        /// division truncates toward zero, so level 0 gives 1. Levels of -19 or lower give 0 or
        /// less, which Mathf.Max raises to 1; for example, level -25 gives (-26/20)+1 = 0, clamped
        /// to 1.
        /// </summary>
        private static int ZoneNumberFromLevelNumber(int levelNumber)
        {
            int zoneNumber = ( (levelNumber - 1) / 20 ) + 1;

            return Mathf.Max( zoneNumber, 1 );
        }

        /// <summary>
        /// Builds the numeric mission ID as zone * 1000 + level, with the zone taken from
        /// levelNumber through ZoneNumberFromLevelNumber. Level 21 gives zone 2 and "2021"; level
        /// 45 gives zone 3 and "3045".
        /// </summary>
        public static string ConstructMissionID(int zoneNumber, int levelNumber)
        {
            int zone = AnalyticsUtils.ZoneNumberFromLevelNumber(levelNumber);

            // 1 * 1000 + 1 = 1001   // [ZONE] * 1000 + [MISSION]
            int missionId = (zone * 1000) + levelNumber;
            return missionId.ToString();
        }

        public static string ConstructMissionName(int zoneNumber, int levelNumber)
        {
            // will be something like Zn1Lvl1. There are no text wordings for the meta levels.

            int zone = AnalyticsUtils.ZoneNumberFromLevelNumber(levelNumber);
            // Level 21 gives "Zn2Lvl21"; the level part is the overall level number, not the
            // position within the zone.
            return String.Format("Zn{0}Lvl{1}", zone, levelNumber);
        }

        /// <summary>
        /// For each entry, appends the amount and then the name with no separator, in the
        /// dictionary's enumeration order. For example, {Grind: 500, Premium: 10} gives
        /// "500coins10gems". Types missing from k_iapTypeNames use their enum name, and an empty
        /// dictionary gives an empty string.
        /// </summary>
        public static string ConstructIAPContentsString(Dictionary<IAPType, int> contents)
        {
            StringBuilder contentsString = new StringBuilder();

            foreach (KeyValuePair<IAPType, int> item in contents)
            {
                contentsString.Append(item.Value.ToString());

                if (k_iapTypeNames.ContainsKey(item.Key))
                    contentsString.Append(k_iapTypeNames[item.Key]);
                else
                    contentsString.Append(item.Key.ToString());

                // InfiniteEnergy entries get an extra "888" after the name, so amount 1 gives
                // "1minUnlimitedEnergy888".
                if (item.Key == IAPType.InfiniteEnergy)
                    contentsString.Append("888");
            }

            return contentsString.ToString();
        }

        /// <summary>
        /// Maps a loot box item to its analytics name through the IAP names. Only Energy and
        /// InfiniteEnergy include count, so Energy with count 5 gives "stamina_5". Unhandled items
        /// log a warning and return an empty string.
        /// </summary>
        public static string GetItemName(LootBoxData.LootBoxItem lootBoxItem, int count)
        {
            string itemName = string.Empty;

            switch (lootBoxItem)
            {
                case LootBoxData.LootBoxItem.Grind:
                    itemName = k_iapTypeNames[IAPType.Grind];
                    break;

                case LootBoxData.LootBoxItem.Premium:
                    itemName = k_iapTypeNames[IAPType.Premium];
                    break;

                case LootBoxData.LootBoxItem.BoostHealth:
                    itemName = k_iapTypeNames[IAPType.BoostHP];
                    break;

                case LootBoxData.LootBoxItem.BoostHoover:
                    itemName = k_iapTypeNames[IAPType.BoostHoover];
                    break;

                case LootBoxData.LootBoxItem.BoostSeeker:
                    itemName = k_iapTypeNames[IAPType.BoostSeeker];
                    break;

                case LootBoxData.LootBoxItem.Energy:
                    itemName = string.Format("{0}_{1}", k_iapTypeNames[IAPType.Energy], count);
                    break;

                case LootBoxData.LootBoxItem.InfiniteEnergy:
                    // InfiniteEnergy reuses the Energy name with "999" inserted, so count 2 gives
                    // "stamina999_2".
                    itemName = string.Format("{0}999_{1}", k_iapTypeNames[IAPType.Energy], count);
                    break;

                case LootBoxData.LootBoxItem.Key:
                    // Key has no IAPType entry, so its name is a literal.
                    itemName = "Key";
                    break;

                default:
                    Debug.LogWarning("Unhandled lootBoxItem Type: " + lootBoxItem.ToString());
                    break;
            }

            return itemName;
        }

        /// <summary>
        /// A miss logs an error but still returns the enum name, so the caller always receives a
        /// non-empty string.
        /// </summary>
        public static string GetItemName(IAPType iapType)
        {
            string itemName = string.Empty;

            if (!k_iapTypeNames.TryGetValue(iapType, out itemName))
            {
                itemName = iapType.ToString();
                Debug.LogError("Unhandled IAPType: " + itemName);
            }

            return itemName;
        }

        /// <summary>
        /// Wraps the three fields in an outer "item" object. For example, ("coins", "currency",
        /// 100) gives {"item": {"itemName": "coins", "itemType": "currency", "itemAmount": 100}}.
        /// </summary>
        public static object CreateTransactionItem(string itemName, string itemType, int itemAmount)
        {
            var jsonItem = new CoreFramework.Json.JsonDictionary
            {
                {
                    "item", new CoreFramework.Json.JsonDictionary
                    {
                        { "itemName", itemName },
                        { "itemType", itemType },
                        { "itemAmount", itemAmount }
                    }
                }
            };

            return jsonItem;
        }

        /// <summary>
        /// Same shape as CreateTransactionItem, but the outer key is "virtualCurrency" and the
        /// inner keys carry the virtualCurrency prefix.
        /// </summary>
        public static object CreateVirtualCurrencyItem(string name, string type, int amount)
        {
            var jsonItem = new CoreFramework.Json.JsonDictionary
            {
                {
                    "virtualCurrency", new CoreFramework.Json.JsonDictionary
                    {
                        { "virtualCurrencyName", name },
                        { "virtualCurrencyType", type },
                        { "virtualCurrencyAmount", amount}
                    }
                }
            };

            return jsonItem;
        }

        #endregion Helper
    }
}
