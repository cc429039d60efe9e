/*
 * Defines command names, parameter keys and the step data key as const strings, grouped by the
 * LEGACY, NEW and params comments. Most values are PascalCase and repeat the constant's name
 * without its k_command or k_param prefix. Because they are consts, callers get a copy of the text
 * at compile time, so a changed value reaches other assemblies only after they are rebuilt.
 */
namespace Goth
{
    public static class CommandIdentifiers
    {
        public const string k_commandWait = "Wait";

        public const string k_commandPause = "Pause";
        public const string k_commandUnpause = "Unpause";

        public const string k_commandDialog = "Dialog";
        public const string k_commandHighlight = "Highlight";
        public const string k_commandHighlightClear = "HighlightClear";
        public const string k_commandWaitForInput = "WaitForInput";
        public const string k_commandClearDialogOverlay = "ClearDialogOverlay";

        // LEGACY
        public const string k_commandWaitForScene = "WaitForScene";
        /// <summary>
        /// The text is "HotelIntroCeremony", longer than the constant's name, so a search for the
        /// name's wording will not find this value.
        /// </summary>
        public const string k_commandHotelIntro = "HotelIntroCeremony";
        public const string k_commandHighlightHotelRoomOne = "HighlightHotelRoomOne";
        public const string k_commandWaitForRoomOneClicked = "WaitForRoomOneClicked";
        public const string k_commandFocusHotelRoomOne = "FocusHotelRoomOne";
        public const string k_commandRewardItemsVisually = "RewardItemsVisually";
        public const string k_commandRewardItemsLogically = "RewardItemsLogically";
        public const string k_commandTutorialSectionComplete = "TutorialSectionComplete";
        public const string k_commandWaitUntilSceneTransitionComplete = "WaitUntilSceneTransitionComplete";
        public const string k_commandTriggerHotelTutorial = "TriggerHotelTutorial";
        public const string k_commandRevealDecorateButton = "RevealDecorateButton";
        public const string k_commandWaitForRenovationInput = "WaitForRenovationInput";
        public const string k_commandRevealDecorCatalog = "RevealDecorCatalog";
        public const string k_commandWaitForRenovationStarted = "WaitForRenovationStarted";
        public const string k_commandWaitForNewDecorAdded = "WaitForNewDecorAdded";
        public const string k_commandEnableHomeButton = "EnableHomeButton";

        public const string k_commandDialogIfInScene = "DialogIfInScene";
        public const string k_commandTransitionToScene = "TransitionToScene";

        // NEW
        public const string k_commandWaitUntilTutorialReady = "WaitUntilTutorialReady";
        public const string k_commandReadyToContinueTutorial = "ReadyToContinueTutorial";
        public const string k_commandEnableRushRenovationButton = "EnableRushRenovationButton";
        public const string k_commandRevealPaintCatalog = "RevealPaintCatalog";
        public const string k_commandEnableHotelButton = "EnableHotelButton";

        /// <summary>
        /// Recorded as "RewardTutorialLootBox", with a word that the constant's name leaves out.
        /// </summary>
        public const string k_commandRewardLootBox = "RewardTutorialLootBox";
        public const string k_commandFocusHotel = "FocusHotel";
        public const string k_commandCompleteMetagameTutorial = "CompleteMetagameTutorial";

        public const string k_commandTutorialComplete = "TutorialComplete";
        public const string k_commandTutorialStepEvent = "TutorialStepEvent";

        public const string k_commandRefreshBoostUI = "RefreshBoostUI";

        public const string k_commandExitZoneLocked = "ExitZoneLocked";

        // Tutorial - Params
        public const string k_paramDelay = "Delay";
        /// <summary>
        /// No parameter key has the same text as any command name in this class, so a command
        /// string cannot be mistaken for a parameter key.
        /// </summary>
        public const string k_paramTargetScene = "TargetScene";
        public const string k_paramItemType = "ItemType";
        public const string k_paramItemQuantity = "ItemQuantity";
        public const string k_paramTutorialID = "TutorialID";
        public const string k_paramRenovationTarget = "RenovationTarget";
        public const string k_paramTargetDecorIndex = "TargetDecorIndex";
        public const string k_paramSelectBoost = "SelectBoost";

        public const string k_stepData = "StepData";
    }
}
