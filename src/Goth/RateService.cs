using System;
using CoreFramework;
using TabTale.Plugins.PSDK;

namespace Goth
{
    /// <summary>
    /// Service for managing rate us data and dialogs
    /// </summary>
    public sealed class RateService : Service
    {
        GothDialogService m_dialogService;
        CommandProcessingService<TutorialCommandProcessor> m_commandProcessing;

        /// <summary>
        /// PlayerPrefs key holding the date of the last prompt. The date is written with the
        /// current culture's ToString and read back with TryParse.
        /// </summary>
        const string LAST_RATE_US_DATE_KEY = "last_rate_us_date";
        DateTime? m_lastRateUsDate;
        DateTime LastRateUsDate
        {
            get
            {
                // Loaded lazily, once. A missing or unparsable value becomes DateTime.MinValue, so
                // the daily limit never blocks the first prompt.
                if (m_lastRateUsDate.HasValue == false)
                {
                    DateTime parsedDate;
                    if (DateTime.TryParse(UnityEngine.PlayerPrefs.GetString(LAST_RATE_US_DATE_KEY), out parsedDate) == false)
                    {
                        parsedDate = DateTime.MinValue;
                    }
                    m_lastRateUsDate = parsedDate;
                }
                return m_lastRateUsDate.Value;
            }

            set
            {
                m_lastRateUsDate = value;
                UnityEngine.PlayerPrefs.SetString(LAST_RATE_US_DATE_KEY, value.ToString());
            }
        }

        public override void OnCompleteInitialisation()
        {
            m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
            m_commandProcessing = GlobalDirector.Service<CommandProcessingService<TutorialCommandProcessor>>();
        }

        /// <summary>
        /// Adds satisfaction points that will trigger a rate us popup when sum reaches a certain threshold
        /// </summary>
        public void AddSmallSatisfaction()
        {
            var rateUs = PSDKMgr.Instance.GetRateUs();
            if (rateUs != null)
            {
                rateUs.SmallSatisfactionPointReached();
            }
        }

        /// <summary>
        /// Adds a larger amount of satisfaction points that will increase likelihood of triggering a rate us popup
        /// </summary>
        public void AddLargeSatisfaction()
        {
            var rateUs = PSDKMgr.Instance.GetRateUs();
            if (rateUs != null)
            {
                rateUs.LargeSatisfactionPointReached();
            }
        }

        /// <summary>
        /// Whether we should show the rate us dialog
        /// </summary>
        public bool ShouldShowRateUs()
        {
            // At most one prompt per calendar day. For example, if the last prompt date is today,
            // the gap is 0 days and the prompt is suppressed.
            if ((DateTime.Today - LastRateUsDate).TotalDays < 1)
            {
                return false;
            }

            bool shouldShowRateUs = false;
            var rateUs = PSDKMgr.Instance.GetRateUs();
            if (rateUs != null)
            {
                shouldShowRateUs = rateUs.ShouldShowRateUs();
            }
            return shouldShowRateUs;
        }

        /// <summary>
        /// Set whether never should be shown in the future
        /// </summary>
        /// <param name="state">If set to <c>true</c> never show again.</param>
        public void SetDoNotShow(bool state)
        {
            // Only true has an effect. Passing false does not re-enable the prompt.
            if (state)
            {
                var rateUs = PSDKMgr.Instance.GetRateUs();
                if (rateUs != null)
                {
                    rateUs.NeverShow();
                }
            }
        }

        /// <summary>
        /// Attempts to show the native or game's rate us dialog
        /// </summary>
        public void TryShowRateUs()
        {
            // Skipped while a tutorial command is running. The date is not updated then, so the
            // prompt can still happen later the same day.
            if (m_commandProcessing.IsCommandBeingProcessed())
            {
                return;
            }

            // The date is recorded before the dialog is shown, so the daily limit applies even if
            // the player dismisses it.
            LastRateUsDate = DateTime.Today;

            if (UseNativeRateScreen())
            {
                Rate();
            }
            else
            {
                m_dialogService.PushRateUsDialog();
            }
        }

        /// <summary>
        /// Takes the user to the store for this app
        /// </summary>
        public void Rate()
        {
            //We don't use the native notification here
            if (UseNativeRateScreen() == false)
            {
				// Opens the Android store page for this bundle identifier.
				UnityEngine.Application.OpenURL("market://details?id=" + PSDKMgr.Instance.BundleIdentifier);
            }
        }

        /// <summary>
        /// In case use UnityRate us then the return value should be false
        /// otherwise true
        /// </summary>
        public bool UseNativeRateScreen()
        {
            // Always false, so TryShowRateUs always pushes the game's own dialog and Rate always
            // opens the store.
            return false;
        }
    }
}
