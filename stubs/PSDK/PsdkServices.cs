// Stand-in for the publisher's SDK (TabTale PSDK): the service interfaces PSDKMgr hands out.
using System.Collections.Generic;

namespace TabTale.Plugins.PSDK
{
    /// <summary>
    /// Analytics events, purchase reports and engagement (A/B decision point) requests.
    /// </summary>
    public interface IPsdkAnalytics
    {
        void LogEvent(long targetsMask, string eventName, Dictionary<string, object> eventParams, bool timed);
        void EndLogEvent(string eventName, Dictionary<string, object> eventParams);
        void ReportPurchase(string localizedPrice, string currency, string productId);

        /// <summary>
        /// Returns false when the request cannot be sent; the answer comes later through
        /// PsdkEventSystem.OnRequestEngagementCompleteEvent.
        /// </summary>
        bool RequestEngagement(string decisionPoint, Dictionary<string, object> parameters);
    }

    /// <summary>
    /// Decides how a return from the background is reported (see onResumeEvent).
    /// </summary>
    public interface IPsdkAppLifeCycleManager
    {
        void SetConfigParams(int sessionDurationSeconds, int resetDurationSeconds, int minimumBackgroundSeconds);
    }

    public interface IPsdkAudience
    {
        void SetBirthYear(int birthYear);
    }

    /// <summary>
    /// Show is answered by onBannerShownEvent or onBannerFailedEvent.
    /// </summary>
    public interface IPsdkBanners
    {
        void Show();
        void Hide();
    }

    /// <summary>
    /// ShowAd is answered once by onRewardedAdDidClosedWithResultEvent (true: reward earned).
    /// </summary>
    public interface IPsdkRewardedAds
    {
        void ShowAd();
        bool IsAdPlaying();
    }

    public interface IPsdkCrashTool
    {
        void AddBreadCrumb(string message);
    }

    /// <summary>
    /// Store billing. InitBilling is answered by onBillingInit, PurchaseItem by onBillingPurchased,
    /// RestorePurchases by onBillingPurchased per restored item and then onBillingPurchaseRestored.
    /// </summary>
    public interface IPsdkBilling
    {
        void InitBilling();
        bool IsInitialised();
        bool IsPurchaseInProgress();
        bool IsPurchased(string productId);
        bool IsConsumable(string productId);
        bool IsNoAdsItem(string productId);
        void PurchaseItem(string productId);
        void RestorePurchases();
        void ClearTransactions();
        string GetLocalizedPriceString(string productId);
        decimal GetPriceInLocalCurrency(string productId);
        string GetISOCurrencySymbol(string productId);
    }

    public interface IPsdkConsent
    {
        ConsentType GetConsent();
        void SetConsent(ConsentType consent);
        void ForgetUser();
        bool ShouldShowPrivacyPolicyOption();
    }

    /// <summary>
    /// Interstitial locations. Show is answered by onShownEvent then onClosedEvent, or by
    /// onShownFailedEvent.
    /// </summary>
    public interface IPsdkLocationManager
    {
        bool IsLocationReady(string location);
        bool IsViewVisible();
        void Show(string location);
        void ReportLocation(string location);
    }

    public interface IPsdkRateUs
    {
        bool ShouldShowRateUs();
        void NeverShow();
        void SmallSatisfactionPointReached();
        void LargeSatisfactionPointReached();
    }
}
