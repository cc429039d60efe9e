namespace Goth
{
    /// <summary>
    /// The places in the game where an interstitial may be shown. LocationService maps each one to
    /// the location name the PSDK location manager knows it by.
    /// </summary>
    public enum InterstitialLocation
    {
        SESSION_START,
        SCENE_TRANSITIONS,
        ACHIEVEMENT_WON,
        BACK_TO_MAIN_MENU,
        FAIL,
        GENERIC_LOCATION,
        IN_SCENE,
        POST_LEVEL,
        PRE_LEVEL,
        REPLAY_LEVEL,
        RETRY
    }
}
