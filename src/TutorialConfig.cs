/*
 * Decides whether tutorial dialogs are shown, by GldVersion. Only "tutorialSettingsB" hides them;
 * every other value, including unknown ones, shows them.
 */
using System.Collections.Generic;
using Goth;
using UnityEngine;

public class TutorialConfig
{
  
    /// <summary>
    /// Cached after the first call for the rest of the run, so a later change of GldVersion does
    /// not change it.
    /// </summary>
    private static bool? smShouldShowTutorialDialogs = null;

    private static readonly Dictionary<string, bool> smOptions = new Dictionary<string, bool>
    {
        { "default", true },
        { "tutorialSettingsA", true },
        { "tutorialSettingsB", false}
    };

    public static bool GetTutorialDialogVisibility()
    {
        if (!smShouldShowTutorialDialogs.HasValue)
        {
            if (smOptions.ContainsKey(EngagementState.GldVersion))
            {
                smShouldShowTutorialDialogs = smOptions[EngagementState.GldVersion];
            }
            else
            {
                smShouldShowTutorialDialogs = smOptions["default"];
            }
        }

        return smShouldShowTutorialDialogs.Value;
    }
}
