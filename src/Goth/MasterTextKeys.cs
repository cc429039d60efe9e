/*
 * Gathers the keys used to look up localised texts as compile-time string constants. They are
 * grouped into nested static classes for decor, dialog, general game and store texts, plus a class
 * holding the category names themselves. Nothing here runs. Each value is a literal that must
 * match a key in the localisation data, and because C# copies const values into the code that uses
 * them, changing one requires rebuilding every assembly that reads it. Constant names use a k_
 * prefix and mostly repeat their value in camel case, though a few differ.
 */
namespace Goth
{
    /// <summary>
    /// Keys for the localised texts.
    /// </summary>
    public static class MasterTextKeys
    {
        /// <summary>
        /// The localisation categories.
        /// </summary>
        public static class Categories
        {
            /// <summary>
            /// The four category names are spelled the same as the four nested key classes below,
            /// but keys are plain strings here, so nothing in this class ties a key to its
            /// category.
            /// </summary>
            public const string k_decor = "Decor";
            public const string k_dialog = "Dialog";
            public const string k_game = "Game";
            public const string k_store = "Store";
        }

        /// <summary>
        /// Keys for decor texts.
        /// </summary>
        public static class Decor
        {
            /// <summary>
            /// Decor keys come in Middle and Side families numbered with two digits, so up to 99
            /// their values sort the same way as text and as numbers.
            /// </summary>
            public const string k_middle01 = "Middle01";
            public const string k_middle02 = "Middle02";
            public const string k_middle03 = "Middle03";
            public const string k_middle04 = "Middle04";
            public const string k_side01 = "Side01";
            public const string k_side02 = "Side02";
            public const string k_side03 = "Side03";
            public const string k_side04 = "Side04";
            public const string k_side05 = "Side05";
            public const string k_side06 = "Side06";
            public const string k_side07 = "Side07";
            /// <summary>
            /// Named variants put an underscore between family and name, unlike the numbered keys,
            /// so a lookup must use the value exactly as written here and not one derived from the
            /// constant name.
            /// </summary>
            public const string k_sideClubhouse1 = "Side_Clubhouse1";
            public const string k_sideClubhouse2 = "Side_Clubhouse2";
            public const string k_middleClubhouse = "Middle_Clubhouse";
            public const string k_sideLydia1 = "Side_Lydia1";
            public const string k_sideLydia2 = "Side_Lydia2";
            public const string k_middleLydia = "Middle_Lydia";
            public const string k_sideMavis1 = "Side_Mavis1";
            public const string k_sideMavis2 = "Side_Mavis2";
            public const string k_middleMavis = "Middle_Mavis";
            /// <summary>
            /// Numbering picks up again after the named variants. From here Middle and Side keys
            /// are mixed rather than grouped, so the order of the constants carries no meaning.
            /// </summary>
            public const string k_side08 = "Side08";
            public const string k_side09 = "Side09";
            public const string k_middle05 = "Middle05";
            public const string k_side10 = "Side10";
            public const string k_side11 = "Side11";
            public const string k_side12 = "Side12";
            public const string k_middle06 = "Middle06";
            public const string k_middle07 = "Middle07";
            public const string k_middle08 = "Middle08";
            public const string k_side13 = "Side13";
            public const string k_side14 = "Side14";
        }

        /// <summary>
        /// Keys for dialog texts.
        /// </summary>
        public static class Dialog
        {
            /// <summary>
            /// Both title values leave out the Character prefix that their constant names carry:
            /// k_characterSkillsTitle maps to "SkillsTitle", not "CharacterSkillsTitle".
            /// </summary>
            public const string k_characterSkillsTitle = "SkillsTitle";
            public const string k_characterBioTitle = "BioTitle";
            /// <summary>
            /// Per-character keys end with the character name, with four characters each for skills
            /// and for bio. Nothing here builds a key from a name, so another character would need
            /// a new constant in each such group.
            /// </summary>
            public const string k_characterSkillsHank = "CharacterSkillsHank";
            public const string k_characterSkillsMavis = "CharacterSkillsMavis";
            public const string k_characterSkillsPedro = "CharacterSkillsPedro";
            public const string k_characterSkillsWendy = "CharacterSkillsWendy";
            public const string k_characterBioHank = "CharacterBioHank";
            public const string k_characterBioMavis = "CharacterBioMavis";
            public const string k_characterBioPedro = "CharacterBioPedro";
            public const string k_characterBioWendy = "CharacterBioWendy";
            /// <summary>
            /// Narrative keys run from 1 to 4 with no letter suffix.
            /// </summary>
            public const string k_dialogNarrative1 = "DialogNarrative1";
            public const string k_dialogNarrative2 = "DialogNarrative2";
            public const string k_dialogNarrative3 = "DialogNarrative3";
            public const string k_dialogNarrative4 = "DialogNarrative4";
            /// <summary>
            /// Tutorial keys are made of DialogTutorial, a topic and a number. In each one the
            /// value equals the constant name without k_ and with its first letter capitalised.
            /// </summary>
            public const string k_dialogTutorialBonus1 = "DialogTutorialBonus1";
            public const string k_dialogTutorialBonus2 = "DialogTutorialBonus2";
            public const string k_dialogTutorialBonus3 = "DialogTutorialBonus3";
            public const string k_dialogTutorialBoostHoover1 = "DialogTutorialBoostHoover1";
            public const string k_dialogTutorialBoostHoover2 = "DialogTutorialBoostHoover2";
            public const string k_dialogTutorialBoostHP1 = "DialogTutorialBoostHP1";
            public const string k_dialogTutorialBoostSeeker1 = "DialogTutorialBoostSeeker1";
            public const string k_dialogTutorialEnemy1 = "DialogTutorialEnemy1";
            /// <summary>
            /// Enemy10 to Enemy14 sit between Enemy1 and Enemy2 because the list follows text
            /// order, where "10" sorts before "2". The Jump and Walking keys follow the same
            /// pattern.
            /// </summary>
            public const string k_dialogTutorialEnemy10 = "DialogTutorialEnemy10";
            public const string k_dialogTutorialEnemy11 = "DialogTutorialEnemy11";
            public const string k_dialogTutorialEnemy12 = "DialogTutorialEnemy12";
            public const string k_dialogTutorialEnemy13 = "DialogTutorialEnemy13";
            public const string k_dialogTutorialEnemy14 = "DialogTutorialEnemy14";
            public const string k_dialogTutorialEnemy2 = "DialogTutorialEnemy2";
            public const string k_dialogTutorialEnemy3 = "DialogTutorialEnemy3";
            public const string k_dialogTutorialEnemy4 = "DialogTutorialEnemy4";
            public const string k_dialogTutorialEnemy5 = "DialogTutorialEnemy5";
            public const string k_dialogTutorialEnemy6 = "DialogTutorialEnemy6";
            public const string k_dialogTutorialEnemy7 = "DialogTutorialEnemy7";
            public const string k_dialogTutorialEnemy8 = "DialogTutorialEnemy8";
            public const string k_dialogTutorialEnemy9 = "DialogTutorialEnemy9";
            public const string k_dialogTutorialFinal1 = "DialogTutorialFinal1";
            public const string k_dialogTutorialFinal2 = "DialogTutorialFinal2";
            public const string k_dialogTutorialFinal3 = "DialogTutorialFinal3";
            public const string k_dialogTutorialFinal4 = "DialogTutorialFinal4";
            public const string k_dialogTutorialFinal5 = "DialogTutorialFinal5";
            public const string k_dialogTutorialFinal6 = "DialogTutorialFinal6";
            public const string k_dialogTutorialFinal7 = "DialogTutorialFinal7";
            /// <summary>
            /// Hotel keys add a letter after the number, such as 1a to 1d. In text order a 1
            /// followed by 0 sorts before a 1 followed by a, so Hotel10a to Hotel12a come before
            /// Hotel1a.
            /// </summary>
            public const string k_dialogTutorialHotel10a = "DialogTutorialHotel10a";
            public const string k_dialogTutorialHotel11a = "DialogTutorialHotel11a";
            public const string k_dialogTutorialHotel12a = "DialogTutorialHotel12a";
            public const string k_dialogTutorialHotel1a = "DialogTutorialHotel1a";
            public const string k_dialogTutorialHotel1b = "DialogTutorialHotel1b";
            public const string k_dialogTutorialHotel1c = "DialogTutorialHotel1c";
            public const string k_dialogTutorialHotel1d = "DialogTutorialHotel1d";
            public const string k_dialogTutorialHotel2a = "DialogTutorialHotel2a";
            public const string k_dialogTutorialHotel2b = "DialogTutorialHotel2b";
            public const string k_dialogTutorialHotel2c = "DialogTutorialHotel2c";
            public const string k_dialogTutorialHotel2d = "DialogTutorialHotel2d";
            public const string k_dialogTutorialHotel3a = "DialogTutorialHotel3a";
            public const string k_dialogTutorialHotel4a = "DialogTutorialHotel4a";
            public const string k_dialogTutorialHotel4b = "DialogTutorialHotel4b";
            public const string k_dialogTutorialHotel5a = "DialogTutorialHotel5a";
            public const string k_dialogTutorialHotel5b = "DialogTutorialHotel5b";
            public const string k_dialogTutorialHotel6a = "DialogTutorialHotel6a";
            public const string k_dialogTutorialHotel7a = "DialogTutorialHotel7a";
            public const string k_dialogTutorialHotel7b = "DialogTutorialHotel7b";
            public const string k_dialogTutorialHotel7c = "DialogTutorialHotel7c";
            public const string k_dialogTutorialHotel8a = "DialogTutorialHotel8a";
            public const string k_dialogTutorialHotel9a = "DialogTutorialHotel9a";
            public const string k_dialogTutorialHotel9b = "DialogTutorialHotel9b";
            /// <summary>
            /// Jump values use the same DialogTutorial prefix and text order as the Enemy keys,
            /// with 10 to 12 listed right after 1.
            /// </summary>
            public const string k_dialogTutorialJump1 = "DialogTutorialJump1";
            public const string k_dialogTutorialJump10 = "DialogTutorialJump10";
            public const string k_dialogTutorialJump11 = "DialogTutorialJump11";
            public const string k_dialogTutorialJump12 = "DialogTutorialJump12";
            public const string k_dialogTutorialJump2 = "DialogTutorialJump2";
            public const string k_dialogTutorialJump3 = "DialogTutorialJump3";
            public const string k_dialogTutorialJump4 = "DialogTutorialJump4";
            public const string k_dialogTutorialJump5 = "DialogTutorialJump5";
            public const string k_dialogTutorialJump6 = "DialogTutorialJump6";
            public const string k_dialogTutorialJump7 = "DialogTutorialJump7";
            public const string k_dialogTutorialJump8 = "DialogTutorialJump8";
            public const string k_dialogTutorialKey1 = "DialogTutorialKey1";
            public const string k_dialogTutorialKey2 = "DialogTutorialKey2";
            public const string k_dialogTutorialMysteryBox1 = "DialogTutorialMysteryBox1";
            public const string k_dialogTutorialMysteryBox2 = "DialogTutorialMysteryBox2";
            /// <summary>
            /// Phlegmball is written with a lower-case b in both the constant name and the value.
            /// Any key assembled by hand must match this spelling exactly.
            /// </summary>
            public const string k_dialogTutorialPhlegmball1 = "DialogTutorialPhlegmball1";
            public const string k_dialogTutorialPhlegmball2 = "DialogTutorialPhlegmball2";
            public const string k_dialogTutorialPhlegmball3 = "DialogTutorialPhlegmball3";
            public const string k_dialogTutorialPhlegmball6 = "DialogTutorialPhlegmball6";
            public const string k_dialogTutorialPhlegmball7 = "DialogTutorialPhlegmball7";
            public const string k_dialogTutorialPhlegmball8 = "DialogTutorialPhlegmball8";
            public const string k_dialogTutorialPhlegmball9 = "DialogTutorialPhlegmball9";
            /// <summary>
            /// StickyWall and Switch keys each run from 1 to 3.
            /// </summary>
            public const string k_dialogTutorialStickyWall1 = "DialogTutorialStickyWall1";
            public const string k_dialogTutorialStickyWall2 = "DialogTutorialStickyWall2";
            public const string k_dialogTutorialStickyWall3 = "DialogTutorialStickyWall3";
            public const string k_dialogTutorialSwitch1 = "DialogTutorialSwitch1";
            public const string k_dialogTutorialSwitch2 = "DialogTutorialSwitch2";
            public const string k_dialogTutorialSwitch3 = "DialogTutorialSwitch3";
            public const string k_dialogTutorialWalking1 = "DialogTutorialWalking1";
            public const string k_dialogTutorialWalking10 = "DialogTutorialWalking10";
            public const string k_dialogTutorialWalking11 = "DialogTutorialWalking11";
            public const string k_dialogTutorialWalking12 = "DialogTutorialWalking12";
            public const string k_dialogTutorialWalking2 = "DialogTutorialWalking2";
            public const string k_dialogTutorialWalking3 = "DialogTutorialWalking3";
            public const string k_dialogTutorialWalking4 = "DialogTutorialWalking4";
            public const string k_dialogTutorialWalking5 = "DialogTutorialWalking5";
            public const string k_dialogTutorialWalking6 = "DialogTutorialWalking6";
            public const string k_dialogTutorialWalking7 = "DialogTutorialWalking7";
            public const string k_dialogTutorialWalking8 = "DialogTutorialWalking8";
            public const string k_dialogTutorialWalking9 = "DialogTutorialWalking9";
            /// <summary>
            /// ZoneLocked keys use the letter suffixes a and b under the single number 1.
            /// </summary>
            public const string k_dialogZoneLocked1a = "DialogZoneLocked1a";
            public const string k_dialogZoneLocked1b = "DialogZoneLocked1b";
            /// <summary>
            /// EndZoneCeremony keys have no Dialog prefix even though they sit in the Dialog class.
            /// They run from 1 to 5.
            /// </summary>
            public const string k_endZoneCeremony1 = "EndZoneCeremony1";
            public const string k_endZoneCeremony2 = "EndZoneCeremony2";
            public const string k_endZoneCeremony3 = "EndZoneCeremony3";
            public const string k_endZoneCeremony4 = "EndZoneCeremony4";
            public const string k_endZoneCeremony5 = "EndZoneCeremony5";
            /// <summary>
            /// The new decor pair lists its body key before its title key, the reverse of the
            /// title-then-body character tooltip pairs below.
            /// </summary>
            public const string k_hotelNewDecorBody = "HotelNewDecorBody";
            public const string k_hotelNewDecorTitle = "HotelNewDecorTitle";
            /// <summary>
            /// Each of the two wolf pup tooltips defines only a Body key, while each character
            /// tooltip defines a Title and Body pair.
            /// </summary>
            public const string k_toolTipFindWolfPupBody = "ToolTipFindWolfPupBody";
            public const string k_toolTipFindAllWolfPupsBody = "ToolTipFindAllWolfPupsBody";
            public const string k_toolTipMavisSkillsTitle = "ToolTipMavisSkillsTitle";
            public const string k_toolTipMavisSkillsBody = "ToolTipMavisSkillsBody";
            public const string k_toolTipHankSkillsTitle = "ToolTipHankSkillsTitle";
            public const string k_toolTipHankSkillsBody = "ToolTipHankSkillsBody";
            public const string k_toolTipWendySkillsTitle = "ToolTipWendySkillsTitle";
            public const string k_toolTipWendySkillsBody = "ToolTipWendySkillsBody";
            public const string k_toolTipPedroSkillsTitle = "ToolTipPedroSkillsTitle";
            public const string k_toolTipPedroSkillsBody = "ToolTipPedroSkillsBody";
            /// <summary>
            /// These two keys have neither the Dialog nor the Tutorial prefix, so the nested class
            /// they sit in is the only grouping they carry here.
            /// </summary>
            public const string k_localNotificationEnergyFull = "LocalNotificationEnergyFull";
            public const string k_dailyRewardTitle = "DailyRewardTitle";
        }

        /// <summary>
        /// Keys for general game texts.
        /// </summary>
        public static class Game
        {
            /// <summary>
            /// General game keys are mostly in text order by value, from AgeGateTitle to
            /// ZoneSelectTitle. This makes a key easy to find, but nothing shown depends on the
            /// order.
            /// </summary>
            public const string k_ageGateTitle = "AgeGateTitle";
            public const string k_boostHoover = "BoostHoover";
            public const string k_boostHooverDescription = "BoostHooverDescription";
            public const string k_boostHP = "BoostHP";
            public const string k_boostHPDescription = "BoostHPDescription";
            public const string k_boostSeeker = "BoostSeeker";
            public const string k_boostSeekerDescription = "BoostSeekerDescription";
            public const string k_boostSelectionTitle = "BoostSelectionTitle";
            /// <summary>
            /// Keys starting with Button run from ButtonBack to ButtonZoneEnter. Other button
            /// captions, such as RateUsConfirmButton, put the word at the end instead.
            /// </summary>
            public const string k_buttonBack = "ButtonBack";
            public const string k_buttonBuy = "ButtonBuy";
            public const string k_buttonChange = "ButtonChange";
            public const string k_buttonClaimItem = "ButtonClaimItem";
            public const string k_buttonConfirm = "ButtonConfirm";
            public const string k_buttonFinishRenovation = "ButtonFinishRenovation";
            public const string k_buttonFloorBuy = "ButtonFloorBuy";
            public const string k_buttonOff = "ButtonOff";
            public const string k_buttonOn = "ButtonOn";
            public const string k_buttonOpen = "ButtonOpen";
            public const string k_buttonPaint = "ButtonPaint";
            public const string k_buttonPlay = "ButtonPlay";
            public const string k_buttonQuit = "ButtonQuit";
            public const string k_buttonRenovate = "ButtonRenovate";
            public const string k_buttonResume = "ButtonResume";
            public const string k_buttonRetry = "ButtonRetry";
            public const string k_buttonRushRenovation = "ButtonRushRenovation";
            public const string k_buttonSelectCharacter = "ButtonSelectCharacter";
            public const string k_buttonUnlockCharacter = "ButtonUnlockCharacter";
            public const string k_buttonWatchAd = "ButtonWatchAd";
            public const string k_buttonZoneEnter = "ButtonZoneEnter";
            public const string k_changeCharacter = "ChangeCharacter";
            public const string k_characterBio = "CharacterBio";
            /// <summary>
            /// Character name keys repeat the four character names used by the Dialog skill and bio
            /// keys, so changing the set of characters touches both classes.
            /// </summary>
            public const string k_characterNameHank = "CharacterNameHank";
            public const string k_characterNameMavis = "CharacterNameMavis";
            public const string k_characterNamePedro = "CharacterNamePedro";
            public const string k_characterNameWendy = "CharacterNameWendy";
            public const string k_characterSelectTitle = "CharacterSelectTitle";
            public const string k_characterSpecialSkills = "CharacterSpecialSkills";
            public const string k_choosePaintColor = "ChoosePaintColor";
            public const string k_confirmPurchaseDialog = "ConfirmPurchaseDialog";
            public const string k_connectionUnavailableBody = "ConnectionUnavailableBody";
            public const string k_connectionUnavailableTitle = "ConnectionUnavailableTitle";
            public const string k_credits = "Credits";
            public const string k_deathMenuTitle = "DeathMenuTitle";
            public const string k_failedMenuTitle = "FailedMenuTitle";
            public const string k_helpAndSupport = "HelpAndSupport";
            public const string k_itemBuyConfirm = "ItemBuyConfirm";
            public const string k_itemSelectTitle = "ItemSelectTitle";
            public const string k_levelElevatorMissingWolfPups = "LevelElevatorMissingWolfPups";
            public const string k_levelInfoWolfpupCollected = "LevelInfoWolfpupCollected";
            public const string k_levelInfoWolfpupUncollected = "LevelInfoWolfpupUncollected";
            public const string k_levelTitle = "LevelTitle";
            public const string k_lootBoxGemTitle = "LootBoxGemTitle";
            public const string k_lootBoxKeyTitle = "LootBoxKeyTitle";
            public const string k_lootBoxNextIn = "LootBoxNextIn";
            public const string k_lootBoxOpen = "LootBoxOpen";
            public const string k_lootBoxTimeTitle = "LootBoxTimeTitle";
            public const string k_lootBoxTitle = "LootBoxTitle";
            public const string k_outOfGemsBody = "OutOfGemsBody";
            public const string k_outOfGemsTitle = "OutOfGemsTitle";
            public const string k_outOfKeysBody = "OutOfKeysBody";
            public const string k_outOfKeysTitle = "OutOfKeysTitle";
            /// <summary>
            /// The out-of-stamina text has two separate body keys, one ending in GemsOnly and one
            /// in WatchOrGems. This class holds both and does not choose between them.
            /// </summary>
            public const string k_outOfStaminaBodyGemsOnly = "OutOfStaminaBodyGemsOnly";
            public const string k_outOfStaminaBodyWatchOrGems = "OutOfStaminaBodyWatchOrGems";
            public const string k_outOfStaminaRefresh = "OutOfStaminaRefresh";
            public const string k_outOfStaminaTitle = "OutOfStaminaTitle";
            public const string k_pauseMenuTitle = "PauseMenuTitle";
            public const string k_privacyPolicy = "PrivacyPolicy";
            public const string k_purchaseBoostBody = "PurchaseBoostBody";
            public const string k_purchaseBoostTitle = "PurchaseBoostTitle";
            public const string k_quitLevelBody = "QuitLevelBody";
            public const string k_quitLevelTitle = "QuitLevelTitle";
            public const string k_rateUs = "RateUs";
            public const string k_rateUsBody = "RateUsBody";
            public const string k_rateUsConfirmButton = "RateUsConfirmButton";
            public const string k_rateUsDoNotShow = "RateUsDoNotShow";
            public const string k_rateUsLaterButton = "RateUsLaterButton";
            public const string k_rateUsTitle = "RateUsTitle";
            public const string k_renovationCompleteTitle = "RenovationCompleteTitle";
            public const string k_restorePurchases = "RestorePurchases";
            /// <summary>
            /// Revive collect text comes as separate Singular, Plural and Complete keys rather than
            /// as one key with a variable form.
            /// </summary>
            public const string k_reviveDialogueCollectSingular = "ReviveDialogueCollectSingular";
            public const string k_reviveDialogueCollectPlural = "ReviveDialogueCollectPlural";
            public const string k_reviveDialogueCollectComplete = "ReviveDialogueCollectComplete";
            public const string k_reviveDialogueDefault = "ReviveDialogueDefault";
            public const string k_reviveDialogueScore = "ReviveDialogueScore";
            public const string k_reviveDialogueScoreComplete = "ReviveDialogueScoreComplete";
            public const string k_settingsControls = "SettingsControls";
            public const string k_settingsMusic = "SettingsMusic";
            public const string k_settingsSound = "SettingsSound";
            public const string k_settingsTitle = "SettingsTitle";
            /// <summary>
            /// Hours, minutes and seconds each have their own shorthand key.
            /// </summary>
            public const string k_shorthandHours = "ShorthandHours";
            public const string k_shorthandMinutes = "ShorthandMinutes";
            public const string k_shorthandSeconds = "ShorthandSeconds";
            public const string k_speedUpRenovationDescription = "SpeedUpRenovationDescription";
            public const string k_starsRequired = "StarsRequired";
            public const string k_storeTitle = "StoreTitle";
            /// <summary>
            /// Sub-objective keys cover four kinds: Collect, EndLevel, Score and Time.
            /// </summary>
            public const string k_subObjectiveCollect = "SubObjectiveCollect";
            public const string k_subObjectiveEndLevel = "SubObjectiveEndLevel";
            public const string k_subObjectiveScore = "SubObjectiveScore";
            public const string k_subObjectiveTime = "SubObjectiveTime";
            public const string k_successNewHighscore = "SuccessNewHighscore";
            public const string k_termsOfUse = "TermsOfUse";
            public const string k_wrongCharacterBody = "WrongCharacterBody";
            public const string k_wrongCharacterTitle = "WrongCharacterTitle";
            /// <summary>
            /// Zone keys are numbered 1 to 4 with no leading zero, unlike the two-digit Decor keys.
            /// </summary>
            public const string k_zone1 = "Zone1";
            public const string k_zone2 = "Zone2";
            public const string k_zone3 = "Zone3";
            public const string k_zone4 = "Zone4";
            public const string k_zoneCeremonyIntroBody = "ZoneCeremonyIntroBody";
            public const string k_zoneCeremonyIntroTitle = "ZoneCeremonyIntroTitle";
            public const string k_zoneCeremonyOutroBody = "ZoneCeremonyOutroBody";
            public const string k_zoneCeremonyOutroTitle = "ZoneCeremonyOutroTitle";
            public const string k_zoneLocked = "ZoneLocked";
            public const string k_zoneSelectTitle = "ZoneSelectTitle";
        }

        /// <summary>
        /// Keys for store texts.
        /// </summary>
        public static class Store
        {
            /// <summary>
            /// Store keys hold purchase result dialogs, rosette labels, category names and product
            /// texts. Each value equals its constant name without k_ and with the first letter
            /// capitalised.
            /// </summary>
            public const string k_restorePurchaseFailedBody = "RestorePurchaseFailedBody";
            public const string k_restorePurchaseFailedTitle = "RestorePurchaseFailedTitle";
            public const string k_restorePurchaseSuccessBody = "RestorePurchaseSuccessBody";
            public const string k_restorePurchaseSuccessTitle = "RestorePurchaseSuccessTitle";
            /// <summary>
            /// Rosette keys are two fixed labels, BestValue and MostPopular.
            /// </summary>
            public const string k_rosetteBestValue = "RosetteBestValue";
            public const string k_rosetteMostPopular = "RosetteMostPopular";
            /// <summary>
            /// Category keys name five store categories. Adding a category means adding a constant
            /// here and a matching entry in the localisation data.
            /// </summary>
            public const string k_storeCategoryCharacters = "StoreCategoryCharacters";
            public const string k_storeCategoryEnergy = "StoreCategoryEnergy";
            public const string k_storeCategoryGrind = "StoreCategoryGrind";
            public const string k_storeCategoryPremium = "StoreCategoryPremium";
            public const string k_storeCategorySale = "StoreCategorySale";
            public const string k_storeEnergyDay = "StoreEnergyDay";
            public const string k_storeEnergyRefill = "StoreEnergyRefill";
            public const string k_storeFailedDialogBody = "StoreFailedDialogBody";
            public const string k_storeFailedDialogTitle = "StoreFailedDialogTitle";
            /// <summary>
            /// Grind keys run from 0 to 2 and Premium keys from 0 to 4, numbered from zero, unlike
            /// the Dialog keys, which start at 1.
            /// </summary>
            public const string k_storeGrind0 = "StoreGrind0";
            public const string k_storeGrind1 = "StoreGrind1";
            public const string k_storeGrind2 = "StoreGrind2";
            public const string k_storeNoAds = "StoreNoAds";
            public const string k_storePackSpecial = "StorePackSpecial";
            public const string k_storePackStarter = "StorePackStarter";
            public const string k_storePremium0 = "StorePremium0";
            public const string k_storePremium1 = "StorePremium1";
            public const string k_storePremium2 = "StorePremium2";
            public const string k_storePremium3 = "StorePremium3";
            public const string k_storePremium4 = "StorePremium4";
            public const string k_storeSuccessDialogBody = "StoreSuccessDialogBody";
            public const string k_storeSuccessDialogTitle = "StoreSuccessDialogTitle";
            /// <summary>
            /// Unavailable is a single plain word rather than a prefixed key. The next key spells
            /// Lootbox with a lower-case b, unlike LootBox in the Game keys.
            /// </summary>
            public const string k_unavailable = "Unavailable";
            public const string k_lootboxFailedDialogBody = "LootboxFailedDialogBody";
        }
    }
}
