/*
 * Holds integer notification ids and some string keys. General ids run from 1 to 18, and the
 * tutorial ids, together with k_sceneChanged and k_tutorialCancelRenovation, run from 1000 to 1024
 * without gaps, so no two ids share a value. Each string key repeats its constant's name without
 * the k_key prefix, except k_keyDialogID.
 */
namespace Goth
{
    public static class GothNotifications
    {
        /// <summary>
        /// General game notifications run from 1 to 18.
        /// </summary>
        public const int k_completedLevel = 1;
        public const int k_restartLevel = 2;
        public const int k_checkpointReached = 3;
        public const int k_playerRevived = 4;
        public const int k_playerKilled = 5;
        public const int k_shakeCamera = 6;
        public const int k_pauseLevel = 7;
        public const int k_unpauseLevel = 8;
        public const int k_dialogSequenceStart = 9;
        public const int k_dialogSequenceFinished = 10;
        public const int k_highlightObjects = 11;
        public const int k_highlightClear = 12;
        public const int k_weaponReload = 13;
        public const int k_clearDialogOverlay = 14;
        public const int k_lootBoxOpened = 15;
        public const int k_successCeremonyMainBegan = 16;
        public const int k_debugMenuToggled = 17;
        /// <summary>
        /// Posted when the player is placed at a checkpoint other than by a respawn.
        /// </summary>
        public const int k_checkpointUpdate = 18;

        /// <summary>
        /// The tutorial block starts at 1000, leaving 19 to 999 unused between the two ranges, so
        /// general ids can be added after 18 without running into it.
        /// </summary>
        public const int k_tutorialWaitForInput = 1000;
        public const int k_tutorialInputReceived = 1001;
        public const int k_tutorialSceneChanged = 1002;
        public const int k_tutorialHotelIntroCompleted = 1003;
        public const int k_tutorialHighlightHotelRoomOne = 1004;
        public const int k_tutorialRoomClicked = 1005;
        public const int k_tutorialRoomOneFocused = 1006;
        public const int k_tutorialFocusHotelRoomOne = 1007;
        public const int k_tutorialRevealDecorateButton = 1008;
        public const int k_tutorialRenovationButtonPressed = 1009;
        public const int k_tutorialRevealDecorCatalog = 1010;
        public const int k_tutorialRenovationStarted = 1011;
        public const int k_tutorialNewDecorAdded = 1012;
        public const int k_tutorialEnableHomeButton = 1013;
        public const int k_tutorialRevealDecorateProgress = 1014;
        public const int k_tutorialEnableRushRenovationButton = 1015;
        public const int k_tutorialRevealPaintCatalog = 1016;
        public const int k_tutorialEnableHotelButton = 1017;
        public const int k_tutorialFocusedHotel = 1018;
        public const int k_tutorialTriggerFocusHotel = 1019;
        public const int k_tutorialCompletedMetagame = 1020;
        public const int k_tutorialRefreshBoostUI = 1021;
        public const int k_tutorialExitZoneLocked = 1022;

        /// <summary>
        /// Has no tutorial prefix but takes 1023 inside the tutorial run, so the next free id after
        /// 1024 is 1025.
        /// </summary>
        public const int k_sceneChanged = 1023;

        /// <summary>
        /// Posted by the tutorial when it needs a running renovation cancelled before it continues.
        /// </summary>
        public const int k_tutorialCancelRenovation = 1024;

        public const string k_keyShakeDuration = "ShakeDuration";
        public const string k_keyShakeMoveMagnitude = "ShakeMoveMagnitude";
        public const string k_keyShakeRotateMagnitude = "ShakeRotateMagnitude";
        /// <summary>
        /// Holds "DialogSequence", not "DialogID", so the key's text differs from its constant's
        /// name.
        /// </summary>
        public const string k_keyDialogID = "DialogSequence";
        public const string k_keyHoldOverlay = "HoldOverlay";
        public const string k_keyUseOverlay = "UseOverlay";
        public const string k_keyInputObject = "InputObject";
        public const string k_keyNewScene = "NewScene";
    }
}
