// Stand-in for the publisher's SDK (TabTale PSDK): PsdkEventSystem, the events the SDK raises.
using System;
using System.Collections.Generic;

namespace TabTale.Plugins.PSDK
{
    /// <summary>
    /// The SDK's events. The stand-in raises them only from its frame runner (see PsdkStandIn), on
    /// the main thread during Engine.RunFrame, never inside the call that caused them.
    /// </summary>
    public class PsdkEventSystem : PsdkSingleton<PsdkEventSystem>
    {
        public event Action onPsdkReady;
        public event Action onSplashRemoved;
        public event Action onConfigurationLoaded;
        public event Action<AppLifeCycleResumeState> onResumeEvent;
        public event Action<ConsentFormType> OnRemoteConsentModeReadyEvent;
        public event Action<string, Dictionary<string, object>> OnRequestEngagementCompleteEvent;

        public event Action onRewardedAdIsReadyEvent;
        public event Action onRewardedAdIsNotReadyEvent;
        public event Action<bool> onRewardedAdDidClosedWithResultEvent;
        public event Action<bool> pauseGameMusicEvent;

        public event Action onBannerShownEvent;
        public event Action onBannerFailedEvent;

        public event Action<string, long> onLocationLoadedEvent;
        public event Action<string, string> onLocationFailedEvent;
        public event Action<string, long> onShownEvent;
        public event Action<string, long> onShownFailedEvent;
        public event Action<string, long> onClosedEvent;

        public event Action<TabTale.BillerErrors> onBillingInit;
        public event Action<TabTale.PurchaseIAPResult> onBillingPurchased;
        public event Action<bool> onBillingPurchaseRestored;

        internal void RaisePsdkReady() { onPsdkReady?.Invoke(); }
        internal void RaiseSplashRemoved() { onSplashRemoved?.Invoke(); }
        internal void RaiseConfigurationLoaded() { onConfigurationLoaded?.Invoke(); }
        internal void RaiseResume(AppLifeCycleResumeState state) { onResumeEvent?.Invoke(state); }
        internal void RaiseRemoteConsentModeReady(ConsentFormType formType) { OnRemoteConsentModeReadyEvent?.Invoke(formType); }
        internal void RaiseRequestEngagementComplete(string decisionPoint, Dictionary<string, object> response) { OnRequestEngagementCompleteEvent?.Invoke(decisionPoint, response); }

        internal void RaiseRewardedAdIsReady() { onRewardedAdIsReadyEvent?.Invoke(); }
        internal void RaiseRewardedAdIsNotReady() { onRewardedAdIsNotReadyEvent?.Invoke(); }
        internal void RaiseRewardedAdClosed(bool rewardEarned) { onRewardedAdDidClosedWithResultEvent?.Invoke(rewardEarned); }
        internal void RaisePauseGameMusic(bool mute) { pauseGameMusicEvent?.Invoke(mute); }
        internal void RaiseBannerFailed() { onBannerFailedEvent?.Invoke(); }

        internal void RaiseLocationLoaded(string location) { onLocationLoadedEvent?.Invoke(location, 0L); }
        internal void RaiseShown(string location) { onShownEvent?.Invoke(location, 0L); }
        internal void RaiseShownFailed(string location) { onShownFailedEvent?.Invoke(location, 0L); }
        internal void RaiseClosed(string location) { onClosedEvent?.Invoke(location, 0L); }

        internal void RaiseBillingInit(TabTale.BillerErrors error) { onBillingInit?.Invoke(error); }
        internal void RaiseBillingPurchased(TabTale.PurchaseIAPResult result) { onBillingPurchased?.Invoke(result); }
        internal void RaiseBillingPurchaseRestored(bool success) { onBillingPurchaseRestored?.Invoke(success); }
    }
}
