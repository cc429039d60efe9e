// Stand-in for the publisher's SDK (TabTale PSDK): the plain services behind PSDKMgr's getters.
using System.Collections.Generic;

namespace TabTale.Plugins.PSDK
{
    /// <summary>
    /// Records what it is told. RequestEngagement is accepted (true) and never answered unless a test
    /// calls PsdkTestControls.RaiseEngagementResponse.
    /// </summary>
    internal sealed class PsdkAnalyticsStandIn : IPsdkAnalytics
    {
        public void LogEvent(long targetsMask, string eventName, Dictionary<string, object> eventParams, bool timed)
        {
            PsdkStandIn.State.LoggedEvents.Add(new PsdkLoggedEvent(targetsMask, eventName, Copy(eventParams), timed));
        }

        public void EndLogEvent(string eventName, Dictionary<string, object> eventParams)
        {
        }

        public void ReportPurchase(string localizedPrice, string currency, string productId)
        {
            PsdkStandIn.State.ReportedPurchases.Add(new PsdkReportedPurchase(localizedPrice, currency, productId));
        }

        public bool RequestEngagement(string decisionPoint, Dictionary<string, object> parameters)
        {
            PsdkStandIn.State.EngagementRequests.Add(new PsdkEngagementRequest(decisionPoint, Copy(parameters)));
            return true;
        }

        /// <summary>
        /// The game reuses and clears its parameter dictionaries, so a record keeps its own copy.
        /// </summary>
        private static Dictionary<string, object> Copy(Dictionary<string, object> parameters)
        {
            return parameters == null ? null : new Dictionary<string, object>(parameters);
        }
    }

    internal sealed class PsdkAppLifeCycleStandIn : IPsdkAppLifeCycleManager
    {
        public void SetConfigParams(int sessionDurationSeconds, int resetDurationSeconds, int minimumBackgroundSeconds)
        {
            PsdkState state = PsdkStandIn.State;
            state.SessionDurationSeconds = sessionDurationSeconds;
            state.ResetDurationSeconds = resetDurationSeconds;
            state.MinimumBackgroundSeconds = minimumBackgroundSeconds;
        }
    }

    internal sealed class PsdkAudienceStandIn : IPsdkAudience
    {
        public void SetBirthYear(int birthYear)
        {
        }
    }

    /// <summary>
    /// No banner fills: Show is answered by onBannerFailedEvent.
    /// </summary>
    internal sealed class PsdkBannersStandIn : IPsdkBanners
    {
        public void Show()
        {
            PsdkStandIn.Post(() => PsdkEventSystem.Instance.RaiseBannerFailed());
        }

        public void Hide()
        {
        }
    }

    /// <summary>
    /// Not ready: ShowAd closes with false on the next frame. When a test made ads ready, the ad
    /// plays for one frame (game music paused) and then closes with the reward earned.
    /// </summary>
    internal sealed class PsdkRewardedAdsStandIn : IPsdkRewardedAds
    {
        public void ShowAd()
        {
            PsdkState state = PsdkStandIn.State;
            state.RewardedAdShowCalls++;
            if (state.RewardedAdsReady && !state.RewardedAdPlaying)
            {
                state.RewardedAdPlaying = true;
                PsdkStandIn.PlayForOneFrame(
                    () => { },
                    () => PsdkStandIn.State.RewardedAdPlaying = false,
                    () => PsdkEventSystem.Instance.RaiseRewardedAdClosed(true));
            }
            else
            {
                PsdkStandIn.Post(() => PsdkEventSystem.Instance.RaiseRewardedAdClosed(false));
            }
        }

        public bool IsAdPlaying()
        {
            return PsdkStandIn.State.RewardedAdPlaying;
        }
    }

    internal sealed class PsdkCrashToolStandIn : IPsdkCrashTool
    {
        public void AddBreadCrumb(string message)
        {
        }
    }

    /// <summary>
    /// Billing opens (onBillingInit with NO_ERROR) but nothing gets paid: PurchaseItem is answered
    /// by a Failed result (PURCHASING_UNAVAILABLE) unless a test set the next result. Products are
    /// unknown (no price) unless a test describes them, and only a successful purchase makes one owned.
    /// </summary>
    internal sealed class PsdkBillingStandIn : IPsdkBilling
    {
        public void InitBilling()
        {
            PostBillingInit();
        }

        /// <summary>Billing opens on the next frame: onBillingInit with NO_ERROR.</summary>
        internal static void PostBillingInit()
        {
            PsdkStandIn.Post(() =>
            {
                PsdkStandIn.State.BillingInitialised = true;
                PsdkEventSystem.Instance.RaiseBillingInit(TabTale.BillerErrors.NO_ERROR);
            });
        }

        public bool IsInitialised()
        {
            return PsdkStandIn.State.BillingInitialised;
        }

        public bool IsPurchaseInProgress()
        {
            return PsdkStandIn.State.PurchaseInProgress;
        }

        public bool IsPurchased(string productId)
        {
            return productId != null && PsdkStandIn.State.OwnedProducts.Contains(productId);
        }

        public bool IsConsumable(string productId)
        {
            return GetProduct(productId).Consumable;
        }

        public bool IsNoAdsItem(string productId)
        {
            return GetProduct(productId).NoAds;
        }

        public void PurchaseItem(string productId)
        {
            PsdkState state = PsdkStandIn.State;
            state.PurchaseCalls.Add(productId);
            state.PurchaseInProgress = true;

            TabTale.PurchaseIAPResultCode resultCode = TabTale.PurchaseIAPResultCode.Failed;
            TabTale.BillerErrors error = TabTale.BillerErrors.PURCHASING_UNAVAILABLE;
            if (state.HasNextPurchaseResult)
            {
                resultCode = state.NextPurchaseResult;
                error = state.NextPurchaseError;
                state.HasNextPurchaseResult = false;
            }

            PsdkStandIn.Post(() =>
            {
                PsdkState current = PsdkStandIn.State;
                current.PurchaseInProgress = false;
                bool success = resultCode == TabTale.PurchaseIAPResultCode.Success;
                if (success && !GetProduct(productId).Consumable)
                {
                    current.OwnedProducts.Add(productId);
                }
                PsdkEventSystem.Instance.RaiseBillingPurchased(MakeResult(productId, resultCode, error));
            });
        }

        /// <summary>
        /// Answers onBillingPurchased (Success) for each owned non-consumable, then
        /// onBillingPurchaseRestored(true). With nothing owned, only the latter.
        /// </summary>
        public void RestorePurchases()
        {
            PsdkStandIn.Post(() =>
            {
                List<string> owned = new List<string>(PsdkStandIn.State.OwnedProducts);
                owned.Sort(System.StringComparer.Ordinal);
                foreach (string productId in owned)
                {
                    if (!GetProduct(productId).Consumable)
                    {
                        PsdkEventSystem.Instance.RaiseBillingPurchased(MakeResult(productId, TabTale.PurchaseIAPResultCode.Success, TabTale.BillerErrors.NO_ERROR));
                    }
                }
                PsdkEventSystem.Instance.RaiseBillingPurchaseRestored(true);
            });
        }

        public void ClearTransactions()
        {
        }

        public string GetLocalizedPriceString(string productId)
        {
            return GetProduct(productId).LocalizedPrice;
        }

        public decimal GetPriceInLocalCurrency(string productId)
        {
            return GetProduct(productId).Price;
        }

        public string GetISOCurrencySymbol(string productId)
        {
            return GetProduct(productId).IsoCurrency;
        }

        private static readonly PsdkProduct s_unknownProduct = new PsdkProduct();

        private static PsdkProduct GetProduct(string productId)
        {
            PsdkProduct product;
            if (productId != null && PsdkStandIn.State.Products.TryGetValue(productId, out product))
            {
                return product;
            }
            return s_unknownProduct;
        }

        private static TabTale.PurchaseIAPResult MakeResult(string productId, TabTale.PurchaseIAPResultCode resultCode, TabTale.BillerErrors error)
        {
            PsdkProduct product = GetProduct(productId);
            bool success = resultCode == TabTale.PurchaseIAPResultCode.Success;
            return new TabTale.PurchaseIAPResult
            {
                result = resultCode,
                error = error,
                purchasedItem = new TabTale.PurchasedItem
                {
                    id = productId,
                    localizedPrice = product.LocalizedPrice,
                    currency = product.IsoCurrency,
                    receipt = success ? "stand-in receipt for " + productId : string.Empty,
                },
            };
        }
    }

    /// <summary>
    /// The device is in a region where ads need consent: the privacy option is offered, and until
    /// the player answers, the game's consent form is asked for. The answer is kept in the
    /// stand-in's own saved state (a PlayerPrefs key); personalised (PA) until answered.
    /// </summary>
    internal sealed class PsdkConsentStandIn : IPsdkConsent
    {
        internal const string k_consentKey = "PsdkStandIn.Consent";

        /// <summary>The form to ask for: the game's until the player has answered.</summary>
        internal static ConsentFormType FormToShow()
        {
            return UnityEngine.PlayerPrefs.HasKey(k_consentKey) ? ConsentFormType.NO_FORM : ConsentFormType.GAME_FORM;
        }

        public ConsentType GetConsent()
        {
            return (ConsentType)UnityEngine.PlayerPrefs.GetInt(k_consentKey, (int)ConsentType.PA);
        }

        public void SetConsent(ConsentType consent)
        {
            UnityEngine.PlayerPrefs.SetInt(k_consentKey, (int)consent);
            UnityEngine.PlayerPrefs.Save();
        }

        public void ForgetUser()
        {
        }

        public bool ShouldShowPrivacyPolicyOption()
        {
            return true;
        }
    }

    /// <summary>
    /// No location is ready: Show is answered by onShownFailedEvent. A location a test made ready
    /// shows for one frame (onShownEvent, game music paused) and then closes (onClosedEvent).
    /// </summary>
    internal sealed class PsdkLocationManagerStandIn : IPsdkLocationManager
    {
        public bool IsLocationReady(string location)
        {
            return location != null && PsdkStandIn.State.ReadyLocations.Contains(location);
        }

        public bool IsViewVisible()
        {
            return PsdkStandIn.State.InterstitialVisible;
        }

        public void Show(string location)
        {
            PsdkState state = PsdkStandIn.State;
            state.LocationShowCalls.Add(location);
            if (IsLocationReady(location) && !state.InterstitialVisible)
            {
                state.InterstitialVisible = true;
                PsdkStandIn.PlayForOneFrame(
                    () => PsdkEventSystem.Instance.RaiseShown(location),
                    () => PsdkStandIn.State.InterstitialVisible = false,
                    () => PsdkEventSystem.Instance.RaiseClosed(location));
            }
            else
            {
                PsdkStandIn.Post(() => PsdkEventSystem.Instance.RaiseShownFailed(location));
            }
        }

        public void ReportLocation(string location)
        {
        }
    }

    /// <summary>
    /// Never asks for a rating unless a test said so; NeverShow silences it for good.
    /// </summary>
    internal sealed class PsdkRateUsStandIn : IPsdkRateUs
    {
        public bool ShouldShowRateUs()
        {
            PsdkState state = PsdkStandIn.State;
            return state.ShouldShowRateUs && !state.RateUsNeverShow;
        }

        public void NeverShow()
        {
            PsdkStandIn.State.RateUsNeverShow = true;
        }

        public void SmallSatisfactionPointReached()
        {
        }

        public void LargeSatisfactionPointReached()
        {
        }
    }
}
