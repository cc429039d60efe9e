/*
 * Decides when to show interstitials: always on quit and on retry, and on failure only from the
 * first level with Rv.
 */
using Goth;
using UnityEngine;

public class InterstitialConfig
{
    public static bool ShouldShowInterstitialOnFail(int levelIndex)
    {
        // That index is 1, so a failure at index 0 shows nothing.
        return levelIndex >= ReviveConfig.GetIndexOfFirstLevelWithRv();
    }

    public static bool ShouldShowInterstitialOnQuit()
    {
        return true;
    }

    public static bool ShouldShowInterstitialOnRetry()
    {
        return true;
    }
}
