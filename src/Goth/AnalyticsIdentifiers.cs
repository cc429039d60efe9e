/*
 * Holds the fixed text, and three integer weights, for analytics events: EventNames gives event
 * names, Parameters gives the keys of an event's data, and Values gives the recorded values for
 * those keys. Every member is a const, so C# copies its value into calling code at compile time,
 * and a changed value reaches another assembly only after that assembly is rebuilt. Several
 * constants, in different groups or in the same one, hold identical text, so a recorded value
 * alone does not show which constant produced it. Three members are string.Format patterns that
 * build values from runtime numbers.
 */
namespace Goth
{
    // Identifiers used for analytics events and parameters.

    public static class AnalyticsIdentifiers
    {
        /// <summary>
        /// Joins two arguments with an underscore through string.Format; for example
        /// string.Format(k_vertor2ParamFormat, 12, 5) gives "12_5". A float argument is formatted
        /// with the current culture, so 1.5 can come out as "1,5" on a device whose culture uses a
        /// decimal comma.
        /// </summary>
        public const string k_vertor2ParamFormat = "{0}_{1}";
        /// <summary>
        /// string.Format(k_missionNameFormat, 3, 12) gives "Zn3Lvl12". The numbers are not padded,
        /// so sorting these names as text puts "Zn10Lvl1" before "Zn2Lvl1".
        /// </summary>
        public const string k_missionNameFormat = "Zn{0}Lvl{1}";

        /// <summary> Event names used to record event case calls. All events that match the ones used in
        /// this class will use the event names defined here. Eg: records an achievement event.
        /// </summary>
        public static class EventNames
        {
            /// <summary>
            /// Each value is the constant's name without its k_ prefix, in camelCase. k_hotelAction
            /// and k_hotelLevel have exactly the same text as the parameter keys of the same names,
            /// and "missionCompleted" is also the text of Values.k_achievementIdMissionComplete and
            /// Values.k_rewardNameMissionComplete.
            /// </summary>
            public const string k_achievement = "achievement";
            public const string k_hotelAction = "hotelAction";
            public const string k_hotelLevel = "hotelLevel";
            public const string k_levelUp = "levelUp";
            public const string k_missionAbandoned = "missionAbandoned";
            public const string k_missionFailed = "missionFailed";
            public const string k_missionStarted = "missionStarted";
            public const string k_missionCompleted = "missionCompleted";
            public const string k_rvWatched = "rvWatched";
            public const string k_shopClicks = "shopClicks";
            public const string k_shopEntered = "shopEntered";
            public const string k_transaction = "transaction";
            public const string k_tutorialStep = "tutorialStep";
            public const string k_uiInteraction = "uiInteraction";
            public const string k_removeUsers = "removeUsers";
        }

        /// <summary> Parameters used to record event data. All events will use these as their format
        /// depends on the event and possible cases.
        /// <para>Eg: records achievement unlocking, RV impression, level switching, stamina.</para>
        /// </summary>
        public static class Parameters
        {
            /// <summary>
            /// Keys for event data. Each value repeats the constant's name without the k_ prefix,
            /// except the four UI keys further down.
            /// </summary>
            public const string k_achievementID = "achievementID";
            public const string k_achievementName = "achievementName";
            public const string k_boostSelected = "boostSelected";
            public const string k_buttonID = "buttonID";
            public const string k_buttonSource = "buttonSource";
            public const string k_buttonValue = "buttonValue";
            public const string k_characterName = "characterName";
            public const string k_checkPointID = "checkPointID";
            public const string k_deathLocation = "deathLocation";
            public const string k_deathType = "deathType";
            public const string k_hardCurrencyBalance = "hardCurrencyBalance";
            public const string k_hotelAction = "hotelAction";
            public const string k_hotelLevel = "hotelLevel";
            public const string k_hpBalance = "hpBalance";
            public const string k_impressionTrigger = "impressionTrigger";
            public const string k_isInitiator = "isInitiator";
            public const string k_isTutorial = "isTutorial";
            public const string k_item = "item";
            public const string k_items = "items";
            public const string k_itemAmount = "itemAmount";
            public const string k_itemName = "itemName";
            public const string k_itemType = "itemType";
            public const string k_keyAvailable = "keyAvailable";
            public const string k_keysBalance = "keysBalance";
            public const string k_levelUpName = "levelUpName";
            public const string k_locationSource = "locationSource";
            public const string k_missionStartedType = "missionStartedType";
            public const string k_missionID = "missionID";
            public const string k_missionType = "missionType";
            public const string k_missionName = "missionName";
            public const string k_mysteryBoxDiscovered = "mysteryBoxDiscovered";
            public const string k_objectiveOne = "objectiveOne";
            public const string k_objectiveOneTarget = "objectiveOneTarget";
            public const string k_objectiveTwo = "objectiveTwo";
            public const string k_objectiveTwoTarget = "objectiveTwoTarget";
            public const string k_productID = "productID";
            public const string k_productsReceived = "productsReceived";
            public const string k_productsSpent = "productsSpent";
            public const string k_projectilesCollected = "projectilesCollected";
            public const string k_projectilesUsed = "projectilesUsed";
            public const string k_realCurrency = "realCurrency";
            public const string k_realCurrencyAmount = "realCurrencyAmount";
            public const string k_realCurrencyType = "realCurrencyType";
            public const string k_revenueValidated = "revenueValidated";
            public const string k_reviveType = "reviveType";
            public const string k_reviveCost = "reviveCost";
            public const string k_reward = "reward";
            public const string k_rewardName = "rewardName";
            public const string k_rewardProducts = "rewardProducts";
            public const string k_rvImpression = "rvImpression";
            public const string k_rvOrigin = "rvOrigin";
            public const string k_rvType = "rvType";
            public const string k_shopID = "shopID";
            public const string k_shopName = "shopName";
            public const string k_shopType = "shopType";
            public const string k_softCurrencyBalance = "softCurrencyBalance";
            public const string k_staminaBalance = "staminaBalance";
            public const string k_stepType = "stepType";
            public const string k_transactionID = "transactionID";
            public const string k_transactionName = "transactionName";
            public const string k_transactionReceipt = "transactionReceipt";
            public const string k_transactionServer = "transactionServer";
            public const string k_transactionType = "transactionType";
            public const string k_tutorialName = "tutorialName";
            public const string k_tutorialStepID = "tutorialStepID";
            public const string k_tutorialStepName = "tutorialStepName";
            /// <summary>
            /// These four keys are written "UIAction", "UILocation", "UIName" and "UIType", so they
            /// do not follow the camelCase of the other keys, and a lookup by exact text must use
            /// this capitalization.
            /// </summary>
            public const string k_uiAction = "UIAction";
            public const string k_uiLocation = "UILocation";
            public const string k_uiName = "UIName";
            public const string k_uiType = "UIType";
            public const string k_userLevel = "userLevel";
            public const string k_userScore = "userScore";
            public const string k_userXP = "userXP";
            public const string k_virtualCurrencies = "virtualCurrencies";
            public const string k_virtualCurrency = "virtualCurrency";
            public const string k_virtualCurrencyAmount = "virtualCurrencyAmount";
            public const string k_virtualCurrencyName = "virtualCurrencyName";
            public const string k_virtualCurrencyType = "virtualCurrencyType";
            public const string k_excludeUser = "excludeUser";
        }

        /// <summary>
        /// Recorded values for the keys above, grouped by a shared name prefix such as k_deathType
        /// or k_uiName. All are strings except the three k_hotelLevel integers.
        /// </summary>
        public static class Values
        {
            /// <summary>
            /// Holds the same "hotelRenovationLootBox" text as k_locationHotelRenovationLootBox,
            /// k_missionNameHotelRenovationLootBox and k_rewardNameRenovationLootBox. Each is a
            /// separate constant, so one can be changed without altering the others.
            /// </summary>
            public const string k_achievementIdHotelRenovationLootBox = "hotelRenovationLootBox";
            public const string k_achievementIdMissionComplete = "missionCompleted";

            /// <summary>
            /// Button values. "store" here is also the text of k_uiLocationStore and k_uiNameStore.
            /// </summary>
            public const string k_buttonPlusCoins = "plusCoins";
            public const string k_buttonPlusGems = "plusGems";
            public const string k_buttonPlusStamina = "plusStamina";
            public const string k_buttonStore = "store";
            public const string k_buttonOutOfGems = "outOfGems";
            public const string k_buttonOutOfCoins = "outOfCoins";

            // All Deaths Title Strings.
            public const string k_deathTypeGap = "gap";
            /// <summary>
            /// The qualifier comes last ("gapPurple"), so both gap values start with "gap" and a
            /// prefix match on "gap" catches both.
            /// </summary>
            public const string k_deathTypePurpleGap = "gapPurple";

            /// <summary>
            /// Obstacle values end in "Obstacle" and enemy values end in "Enemy", so the recorded
            /// text shows which group a death came from. The vent entry is recorded as
            /// "ventObstacle", and the two gap values use neither suffix.
            /// </summary>
            public const string k_deathTypeBlocker = "blockerObstacle";
            public const string k_deathTypeSpike = "spikeObstacle";
            public const string k_deathTypeTimedCrusher = "timedCrusherObstacle";
            public const string k_deathTypeStomper = "stomperObstacle";
            public const string k_deathTypeStaticEnemy = "staticEnemy";
            public const string k_deathTypeSpikedStaticEnemy = "spikedStaticEnemy";
            public const string k_deathTypeWalkingEnemy = "walkingEnemy";
            public const string k_deathTypePartollingEnemy = "patrollingEnemy";
            public const string k_deathTypeflyingConstantEnemy = "flyingConstantEnemy";
            public const string k_deathTypeFlyingPatrolEnemy = "flyingPatrolEnemy";
            public const string k_deathTypeShooterEnemy = "shooterEnemy";
            public const string k_deathTypeChaserEnemy = "chaserEnemy";
            public const string k_deathTypeRusherEnemy = "rusherEnemy";
            public const string k_deathTypeDamageVent = "ventObstacle";

            /// <summary>
            /// "hotel" is also the text of k_uiLocationHotel and k_uiNameHotel, and
            /// "characterSelect" appears again in k_uiLocationCharacterSelect,
            /// k_missionNameCharacterSelect and k_uiNameCharacterSelect.
            /// </summary>
            public const string k_locationHotel = "hotel";
            public const string k_locationHomeScreen = "homeScreen";
            public const string k_locationCharacterSelect = "characterSelect";
            public const string k_locationHotelRenovationLootBox = "hotelRenovationLootBox";

            /// <summary>
            /// Entry is recorded as "hotelEntry" and leaving as "hotelLeave". The first value does
            /// not use the word Enter from its constant name.
            /// </summary>
            public const string k_hotelActionEnter = "hotelEntry";
            public const string k_hotelActionLeave = "hotelLeave";
            /// <summary>
            /// The three weights rise by a factor of 1000 and then by 100. As a worked sum, 2
            /// floors, 3 rooms and 5 decorations give 2 x 100000 + 3 x 1000 + 5 x 1 = 203005. Such
            /// a sum keeps the counts apart only while decorations stay below 1000 and rooms below
            /// 100, because 1000 decorations equal one room and 100 rooms equal one floor.
            /// </summary>
            public const int k_hotelLevelDecoration = 1;
            public const int k_hotelLevelRoom = 1000;
            public const int k_hotelLevelFloor = 100000;

            /// <summary>
            /// Item names and item types share this group. "decoration" is also k_uiNameDecoration,
            /// and "key" is also k_virtualCurrencyNameKey.
            /// </summary>
            public const string k_itemNameDecoration = "decoration";
            public const string k_itemNameKey = "key";
            public const string k_itemNameFloor = "newHotelFloor";
            public const string k_itemNamePaint = "paint";
            public const string k_itemNameStars = "stars";
            public const string k_itemNameWolfPup = "wolfPup";
            public const string k_itemTypeBoost = "boost";
            public const string k_itemTypeDecorate = "decorate";
            public const string k_itemTypeRedecorate = "k_itemTypeRedecorate";
            public const string k_itemTypeStamina = "stamina";
            public const string k_itemTypeCharacter = "character";

            /// <summary>
            /// "click" is also the text of k_uiActionClick.
            /// </summary>
            public const string k_impressionTriggerClick = "click";
            public const string k_impressionTriggerUncontrolled = "uncontrolled";

            /// <summary>
            /// Loot box names end in "Lootbox" with a lowercase b, while k_uiLocationLootBoxAd and
            /// the values beside it use "lootBox" with a capital B.
            /// </summary>
            public const string k_lootBoxNameAds = "adLootbox";
            public const string k_lootBoxNamePremium = "premiumLootbox";
            public const string k_lootBoxNameKey = "keyLootbox";

            /// <summary>
            /// "NA" and "NULL" are different texts, so recorded data can tell these two values
            /// apart.
            /// </summary>
            public const string k_missingParam = "NA";
            public const string k_null = "NULL";
            public const string k_new = "new";
            public const string k_revived = "revived";

            /// <summary>
            /// These three start with a capital letter, as do k_reviveTypeRV and
            /// k_reviveTypePremium, while most values in this group are camelCase.
            /// </summary>
            public const string k_heads = "Heads";
            public const string k_score = "Score";
            public const string k_time = "Time";

            /// <summary>
            /// Takes three string.Format arguments in the order hp, hoover, seeker:
            /// string.Format(k_boostSelectedFormat, 1, 0, 2) gives "hp1_hoover0_seeker2". BoostType
            /// lists Hoover before HP, so passing the counts in enum order would swap the first
            /// two.
            /// </summary>
            public const string k_boostSelectedFormat = "hp{0}_hoover{1}_seeker{2}";

            /// <summary>
            /// Fixed mission names. None of them starts with "Zn", so they can never equal a name
            /// built from k_missionNameFormat.
            /// </summary>
            public const string k_missionNameHotelOverview = "hotelOverview";
            public const string k_missionNameHotelRenovation = "hotelRenovation";
            public const string k_missionNameHotelRoom = "hotelRoom";
            public const string k_missionNameHotelRenovationLootBox = "hotelRenovationLootBox";
            public const string k_missionNameLootBox = "lootBox";
            public const string k_missionNameCharacterSelect = "characterSelect";

            /// <summary>
            /// Only two mission types are defined.
            /// </summary>
            public const string k_missionTypeRegular = "regular";
            public const string k_missionTypeBonus = "bonus";

            /// <summary>
            /// Revive types are "RV" and "Premium", while the related RV type k_rvTypeRevive is
            /// recorded as "rvRevive".
            /// </summary>
            public const string k_reviveTypeRV = "RV";
            public const string k_reviveTypePremium = "Premium";

            public const string k_rewardNameMissionComplete = "missionCompleted";
            public const string k_rewardNameRenovationLootBox = "hotelRenovationLootBox";

            /// <summary>
            /// k_rvLocationHotel is "hotelScene", not "hotel", so it differs from k_locationHotel
            /// and k_uiLocationHotel.
            /// </summary>
            public const string k_rvLocationGameOver = "gameOver";
            public const string k_rvLocationHotel = "hotelScene";
            public const string k_rvLocationHotelRenovation = "hotelRenovation";
            public const string k_rvLocationLootBox = "lootBox";
            public const string k_rvLocationOutOfEnergy = "outOfEnergy";

            /// <summary>
            /// All RV type values start with "rv", as do k_rvCharacterRun and k_rvDoubleCoins. The
            /// soft currency type is recorded as "rvCoins".
            /// </summary>
            public const string k_rvTypeBuildTimer = "rvBuild";
            public const string k_rvTypeRevive = "rvRevive";
            public const string k_rvTypeSoftCurrency = "rvCoins";
            public const string k_rvTypeStamina = "rvStamina";
            public const string k_rvTypeTimedLootBox = "rvLootbox";

            public const string k_rvCharacterRun = "rvCharacterRun";
            public const string k_rvDoubleCoins = "rvDoubleCoins";

            public const string k_stepTypeMandatory = "mandatory";
            public const string k_stepTypeOptional = "optional";

            /// <summary>
            /// k_storeNameMain is "storeMain" and k_storeTypeMain is "mainStore". The words are in
            /// opposite order, so the two values are not interchangeable.
            /// </summary>
            public const string k_storeNameMain = "storeMain";
            public const string k_storeTypeMain = "mainStore";
            public const string k_storeTypeCharacter = "characterStore";

            /// <summary>
            /// Transaction names are lowercase, while the transaction types and servers below are
            /// uppercase.
            /// </summary>
            public const string k_transactionNameRevive = "revive";
            public const string k_transactionNameCollect = "collect";
            public const string k_transactionNameUse = "use";
            public const string k_transactionTypePurchase = "PURCHASE";
            public const string k_transactionTypeSale = "SALE";
            public const string k_transactionTypeTrade = "TRADE";
            public const string k_transactionServerApple = "APPLE";
            public const string k_transactionServerAmazon = "AMAZON";
            public const string k_transactionServerGoogle = "GOOGLE";
            public const string k_transactionServerValve = "VALVE";

            /// <summary>
            /// "impression" is also the text of k_uiNameImpression, so an action value and a name
            /// value can carry the same text.
            /// </summary>
            public const string k_uiActionClick = "click";
            public const string k_uiActionImpression = "impression";

            /// <summary>
            /// Popup locations start with "popup". The three loot box locations join "lootBox" and
            /// a box name with an underscore, the same shape that
            /// string.Format(k_vertor2ParamFormat, "lootBox", "lootBoxAd") produces.
            /// </summary>
            public const string k_uiLocationBoostSelect = "boostSelect";
            public const string k_uiLocationCharacterSelect = "characterSelect";
            public const string k_uiLocationDecorationCatalogue = "decorationCatalogue";
            public const string k_uiLocationDecorationPaint = "decorationPaint";
            public const string k_uiLocationHotel = "hotel";
            public const string k_uiLocationLevelCard = "popupLevelCard";
            public const string k_uiLocationLevelFailed = "popupLevelFailed";
            public const string k_uiLocationLevelQuit = "popupLevelQuit";
            public const string k_uiLocationLootBox = "lootBox";
            public const string k_uiLocationPauseMenu = "popupPause";
            public const string k_uiLocationRefillStamina = "popupRefillStamina";
            public const string k_uiLocationRushDecoration = "popupRushDecoration";
            public const string k_uiLocationStore = "store";
            public const string k_uiLocationStarterPack = "starterPack";
            public const string k_uiLocationLootBoxAd = "lootBox_lootBoxAd";
            public const string k_uiLocationLootBoxKey = "lootBox_lootBoxKey";
            public const string k_uiLocationLootBoxPremium = "lootBox_lootBoxPremium";

            /// <summary>
            /// Several UI names have the same text as a location value, for example "lootBox",
            /// "hotel", "store" and "characterSelect".
            /// </summary>
            public const string k_uiNameBuy = "buy";
            public const string k_uiNameStarterPackInfo = "starterPack_info";
            public const string k_uiNameBuyRoom = "buyRoom";
            public const string k_uiNameCharacterSelect = "characterSelect";
            public const string k_uiNameClose = "close";
            public const string k_uiNameDecoration = "decoration";
            public const string k_uiNameDecorationConfirm = "decorationConfirm";
            public const string k_uiNameDecorationCancel = "decorationCancel";
            public const string k_uiNameHotel = "hotel";
            public const string k_uiNameInfo = "info";
            public const string k_uiNameLootBox = "lootBox";
            public const string k_uiNameMoreApps = "moreApps";
            public const string k_uiNameOpen = "open";
            public const string k_uiNameImpression = "impression";
            public const string k_uiNamePaint = "paint";
            public const string k_uiNamePaintConfirm = "paintConfirm";
            public const string k_uiNamePause = "pause";
            public const string k_uiNamePlay = "play";
            public const string k_uiNameResume = "resume";
            public const string k_uiNameQuit = "quit";
            public const string k_uiNameRetry = "retry";
            public const string k_uiNameRenovateCenter = "renovateCenter";
            public const string k_uiNameRenovateComplete = "renovateComplete";
            public const string k_uiNameRenovateLeft = "renovateLeft";
            public const string k_uiNameRenovatePaint = "renovatePaint";
            public const string k_uiNameRenovateRight = "renovateRight";
            public const string k_uiNameRenovateRush = "renovateRush";
            public const string k_uiNameSettings = "settings";
            public const string k_uiNameStaminaContainer = "staminaContainer";
            public const string k_uiNameStore = "store";
            /// <summary>
            /// Recorded in the plural, "toggleRenovations", unlike the constant's name.
            /// </summary>
            public const string k_uiNameToggleRenovation = "toggleRenovations";
            public const string k_uiNameWatchAd = "watchAd";
            public const string k_uiNameZoneSelect = "zoneSelect";
            public const string k_uiNameZoomIn = "zoomIn";
            public const string k_uiNameZoomOut = "zoomOut";

            /// <summary>
            /// "item" is also the text of the parameter key Parameters.k_item.
            /// </summary>
            public const string k_uiTypeItem = "item";
            public const string k_uiTypeButton = "button";
            public const string k_uiTypeCloseButton = "closeButton";
            public const string k_uiTypePopup = "popup";
            public const string k_uiTypeBuyButton = "buyButton";

            /// <summary>
            /// Premium and grind names are recorded as "hardcurrency" and "softcurrency", all
            /// lowercase and without the words premium or grind from the constant names.
            /// </summary>
            public const string k_virtualCurrencyNameKey = "key";
            public const string k_virtualCurrencyNamePremium = "hardcurrency";
            public const string k_virtualCurrencyNameGrind = "softcurrency";

            /// <summary>
            /// Currency types are uppercase. "PREMIUM_GRIND" joins the other two with an underscore
            /// and is a third value, distinct from both.
            /// </summary>
            public const string k_virtualCurrencyTypeGrind = "GRIND";
            public const string k_virtualCurrencyTypePremium = "PREMIUM";
            public const string k_virtualCurrencyTypePremiumGrind = "PREMIUM_GRIND";
        }
    }
}
