// Stand-in for the publisher's SDK (TabTale PSDK): the test-control surface (tests only; nothing in src calls it).
using System.Collections.Generic;

namespace TabTale.Plugins.PSDK
{
    /// <summary>
    /// The only way to make the stand-in give another answer than its plain one (no ads, unpaid
    /// purchases, no rate-us, no engagement answer), and to read what it was told. Events a
    /// control causes are delivered on the next Engine.RunFrame, like the SDK's own. Engine.Reset()
    /// puts every answer back and forgets every record.
    /// </summary>
    public static class PsdkTestControls
    {
        #region Answers

        /// <summary>
        /// Rewarded ads become (not) ready; raises onRewardedAdIsReadyEvent or
        /// onRewardedAdIsNotReadyEvent.
        /// </summary>
        public static void SetRewardedAdsReady(bool ready)
        {
            PsdkStandIn.State.RewardedAdsReady = ready;
            PsdkStandIn.Post(() =>
            {
                if (ready)
                {
                    PsdkEventSystem.Instance.RaiseRewardedAdIsReady();
                }
                else
                {
                    PsdkEventSystem.Instance.RaiseRewardedAdIsNotReady();
                }
            });
        }

        /// <summary>
        /// An interstitial location becomes (not) ready; becoming ready raises onLocationLoadedEvent.
        /// </summary>
        public static void SetLocationReady(string location, bool ready)
        {
            if (ready)
            {
                PsdkStandIn.State.ReadyLocations.Add(location);
                PsdkStandIn.Post(() => PsdkEventSystem.Instance.RaiseLocationLoaded(location));
            }
            else
            {
                PsdkStandIn.State.ReadyLocations.Remove(location);
            }
        }

        /// <summary>
        /// Billing reports its init result again (onBillingInit), as when the store connection comes
        /// back; the game then reads the products described since it first started.
        /// </summary>
        public static void RaiseBillingInit()
        {
            PsdkBillingStandIn.PostBillingInit();
        }

        /// <summary>
        /// Describes a store product (unknown products have price 0 and empty strings).
        /// </summary>
        public static void SetProduct(string productId, decimal price, string localizedPrice, string isoCurrency, bool consumable = false, bool noAds = false)
        {
            PsdkStandIn.State.Products[productId] = new PsdkProduct
            {
                Price = price,
                LocalizedPrice = localizedPrice ?? string.Empty,
                IsoCurrency = isoCurrency ?? string.Empty,
                Consumable = consumable,
                NoAds = noAds,
            };
        }

        /// <summary>
        /// The answer to the next PurchaseItem only; later ones go back to Failed /
        /// PURCHASING_UNAVAILABLE. A Success makes a non-consumable product owned.
        /// </summary>
        public static void SetNextPurchaseResult(TabTale.PurchaseIAPResultCode result, TabTale.BillerErrors error = TabTale.BillerErrors.NO_ERROR)
        {
            PsdkState state = PsdkStandIn.State;
            state.HasNextPurchaseResult = true;
            state.NextPurchaseResult = result;
            state.NextPurchaseError = error;
        }

        public static void SetShouldShowRateUs(bool shouldShow)
        {
            PsdkStandIn.State.ShouldShowRateUs = shouldShow;
        }

        /// <summary>
        /// Answers an engagement request: raises OnRequestEngagementCompleteEvent.
        /// </summary>
        public static void RaiseEngagementResponse(string decisionPoint, Dictionary<string, object> response)
        {
            PsdkStandIn.Post(() => PsdkEventSystem.Instance.RaiseRequestEngagementComplete(decisionPoint, response));
        }
        #endregion

        #region Records
        public static IReadOnlyList<PsdkLoggedEvent> LoggedEvents { get { return PsdkStandIn.State.LoggedEvents; } }
        public static IReadOnlyList<PsdkReportedPurchase> ReportedPurchases { get { return PsdkStandIn.State.ReportedPurchases; } }
        public static IReadOnlyList<PsdkEngagementRequest> EngagementRequests { get { return PsdkStandIn.State.EngagementRequests; } }
        public static int RewardedAdShowCalls { get { return PsdkStandIn.State.RewardedAdShowCalls; } }
        public static IReadOnlyList<string> LocationShowCalls { get { return PsdkStandIn.State.LocationShowCalls; } }
        public static IReadOnlyList<string> PurchaseCalls { get { return PsdkStandIn.State.PurchaseCalls; } }
        #endregion
    }

    /// <summary>
    /// One LogEvent (or EndLogEvent, with TargetsMask 0) call; Parameters is a copy (may be null).
    /// </summary>
    public sealed class PsdkLoggedEvent
    {
        public readonly long TargetsMask;
        public readonly string Name;
        public readonly Dictionary<string, object> Parameters;
        public readonly bool Timed;

        public PsdkLoggedEvent(long targetsMask, string name, Dictionary<string, object> parameters, bool timed)
        {
            TargetsMask = targetsMask;
            Name = name;
            Parameters = parameters;
            Timed = timed;
        }
    }

    public sealed class PsdkReportedPurchase
    {
        public readonly string LocalizedPrice;
        public readonly string Currency;
        public readonly string ProductId;

        public PsdkReportedPurchase(string localizedPrice, string currency, string productId)
        {
            LocalizedPrice = localizedPrice;
            Currency = currency;
            ProductId = productId;
        }
    }

    public sealed class PsdkEngagementRequest
    {
        public readonly string DecisionPoint;
        public readonly Dictionary<string, object> Parameters;

        public PsdkEngagementRequest(string decisionPoint, Dictionary<string, object> parameters)
        {
            DecisionPoint = decisionPoint;
            Parameters = parameters;
        }
    }
}
