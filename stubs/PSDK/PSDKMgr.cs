// Stand-in for the publisher's SDK (TabTale PSDK): PSDKMgr, its services and the PsdkSingleton base.
namespace TabTale.Plugins.PSDK
{
    /// <summary>
    /// One instance of T per engine world: Engine.Reset() drops it, and the next read makes a new
    /// one, so listeners of a torn-down world are not called again.
    /// </summary>
    public class PsdkSingleton<T> where T : class, new()
    {
        public static T Instance
        {
            get { return PsdkStandIn.GetSingleton<T>(); }
        }
    }

    /// <summary>
    /// The SDK's entry point. Setup always succeeds; its ready, splash and configuration events come
    /// on a later frame (listeners are attached before Setup). Every Get*Service() answers.
    /// </summary>
    public class PSDKMgr : PsdkSingleton<PSDKMgr>
    {
        private const string k_bundleIdentifier = "com.example.goth";

        private readonly PsdkAnalyticsStandIn m_analytics = new PsdkAnalyticsStandIn();
        private readonly PsdkAppLifeCycleStandIn m_appLifeCycle = new PsdkAppLifeCycleStandIn();
        private readonly PsdkAudienceStandIn m_audience = new PsdkAudienceStandIn();
        private readonly PsdkBannersStandIn m_banners = new PsdkBannersStandIn();
        private readonly PsdkRewardedAdsStandIn m_rewardedAds = new PsdkRewardedAdsStandIn();
        private readonly PsdkCrashToolStandIn m_crashTool = new PsdkCrashToolStandIn();
        private readonly PsdkBillingStandIn m_billing = new PsdkBillingStandIn();
        private readonly PsdkConsentStandIn m_consent = new PsdkConsentStandIn();
        private readonly PsdkLocationManagerStandIn m_locationManager = new PsdkLocationManagerStandIn();
        private readonly PsdkRateUsStandIn m_rateUs = new PsdkRateUsStandIn();

        /// <summary>
        /// The stand-in's app has no store listing; this placeholder id stands for the bundle's.
        /// </summary>
        public string BundleIdentifier
        {
            get { return k_bundleIdentifier; }
        }

        /// <summary>
        /// Returns true. The first call of a world raises onSplashRemoved, onPsdkReady,
        /// OnRemoteConsentModeReadyEvent and onConfigurationLoaded on the next frame.
        /// </summary>
        public bool Setup(string configJson, string language)
        {
            PsdkState state = PsdkStandIn.State;
            state.SetupCalls++;
            if (state.SetupCalls == 1)
            {
                PsdkStandIn.EnsureRunner();
                PsdkStandIn.Post(() =>
                {
                    PsdkEventSystem events = PsdkEventSystem.Instance;
                    events.RaiseSplashRemoved();
                    events.RaisePsdkReady();
                    events.RaiseRemoteConsentModeReady(PsdkConsentStandIn.FormToShow());
                    events.RaiseConfigurationLoaded();
                });
            }
            return true;
        }

        public void AppIsReady()
        {
        }

        /// <summary>
        /// False: the SDK has nothing open that the back button should close.
        /// </summary>
        public bool OnBackPressed()
        {
            return false;
        }

        public IPsdkAnalytics GetAnalyticsService()
        {
            return m_analytics;
        }

        public IPsdkAppLifeCycleManager GetAppLifecycleManager()
        {
            return m_appLifeCycle;
        }

        public IPsdkAudience GetAudience()
        {
            return m_audience;
        }

        public IPsdkBanners GetBannersService()
        {
            return m_banners;
        }

        public IPsdkRewardedAds GetRewardedAdsService()
        {
            return m_rewardedAds;
        }

        public IPsdkCrashTool GetCrashMonitoringToolService()
        {
            return m_crashTool;
        }

        public IPsdkBilling GetBilling()
        {
            return m_billing;
        }

        public IPsdkConsent GetConsentService()
        {
            return m_consent;
        }

        public IPsdkLocationManager GetLocationManagerService()
        {
            return m_locationManager;
        }

        public IPsdkRateUs GetRateUs()
        {
            return m_rateUs;
        }
    }
}
