// Stand-in for the publisher's SDK (TabTale PSDK): the stand-in's per-world state and its frame runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.Plugins.PSDK
{
    /// <summary>
    /// Everything one engine world of the stand-in knows: the answers it gives (changed only by
    /// PsdkTestControls) and the calls it has recorded. Engine.Reset() replaces it with a new one.
    /// </summary>
    internal sealed class PsdkState
    {
        // Answers.
        public bool RewardedAdsReady;
        public readonly HashSet<string> ReadyLocations = new HashSet<string>();
        public readonly Dictionary<string, PsdkProduct> Products = new Dictionary<string, PsdkProduct>();
        public readonly HashSet<string> OwnedProducts = new HashSet<string>();
        public bool HasNextPurchaseResult;
        public TabTale.PurchaseIAPResultCode NextPurchaseResult;
        public TabTale.BillerErrors NextPurchaseError;
        public bool ShouldShowRateUs;

        // Live status.
        public bool BillingInitialised;
        public bool PurchaseInProgress;
        public bool RewardedAdPlaying;
        public bool InterstitialVisible;
        public bool RateUsNeverShow;
        public int SessionDurationSeconds = int.MaxValue;
        public int ResetDurationSeconds = int.MaxValue;
        public int MinimumBackgroundSeconds;
        public float PauseTime = -1f;

        // Records.
        public int SetupCalls;
        public readonly List<PsdkLoggedEvent> LoggedEvents = new List<PsdkLoggedEvent>();
        public readonly List<PsdkReportedPurchase> ReportedPurchases = new List<PsdkReportedPurchase>();
        public readonly List<PsdkEngagementRequest> EngagementRequests = new List<PsdkEngagementRequest>();
        public int RewardedAdShowCalls;
        public readonly List<string> LocationShowCalls = new List<string>();
        public readonly List<string> PurchaseCalls = new List<string>();
    }

    /// <summary>
    /// A store product as a test describes it; unknown products have no price.
    /// </summary>
    internal sealed class PsdkProduct
    {
        public decimal Price;
        public string LocalizedPrice = string.Empty;
        public string IsoCurrency = string.Empty;
        public bool Consumable;
        public bool NoAds;
    }

    /// <summary>
    /// Holds the current world's state, singletons and pending events. Events are posted here and
    /// delivered by PsdkStandInRunner's Update on a frame after the one they were posted in.
    /// </summary>
    internal static class PsdkStandIn
    {
        private struct PendingEvent
        {
            public int PostedFrame;
            public Action Raise;
        }

        private static PsdkState s_state = new PsdkState();
        private static readonly Dictionary<Type, object> s_singletons = new Dictionary<Type, object>();
        private static readonly List<PendingEvent> s_pending = new List<PendingEvent>();
        private static PsdkStandInRunner s_runner;

        static PsdkStandIn()
        {
            Engine.ResetCompleted += Reset;
        }

        public static PsdkState State
        {
            get { return s_state; }
        }

        public static T GetSingleton<T>() where T : class, new()
        {
            object instance;
            if (!s_singletons.TryGetValue(typeof(T), out instance))
            {
                instance = new T();
                s_singletons[typeof(T)] = instance;
            }
            return (T)instance;
        }

        /// <summary>
        /// Forgets the world: answers, records, listeners (the singletons) and pending events.
        /// </summary>
        public static void Reset()
        {
            s_state = new PsdkState();
            s_singletons.Clear();
            s_pending.Clear();
            s_runner = null;
        }

        /// <summary>
        /// Queues an event for the next frame (or the frame after, when posted during the runner's
        /// own Update).
        /// </summary>
        public static void Post(Action raise)
        {
            EnsureRunner();
            s_pending.Add(new PendingEvent { PostedFrame = Time.frameCount, Raise = raise });
        }

        /// <summary>
        /// Plays a full-screen ad for one frame: on the next frame game music pauses and shown
        /// runs; on the frame after, ended runs, game music resumes and closed runs.
        /// </summary>
        public static void PlayForOneFrame(Action shown, Action ended, Action closed)
        {
            Post(() =>
            {
                PsdkEventSystem.Instance.RaisePauseGameMusic(true);
                shown();
                Post(() =>
                {
                    ended();
                    PsdkEventSystem.Instance.RaisePauseGameMusic(false);
                    closed();
                });
            });
        }

        /// <summary>
        /// (Re)creates the hidden object whose Update delivers the events.
        /// </summary>
        public static void EnsureRunner()
        {
            if (s_runner == null)
            {
                GameObject runnerObject = new GameObject("PSDK stand-in");
                UnityEngine.Object.DontDestroyOnLoad(runnerObject);
                s_runner = runnerObject.AddComponent<PsdkStandInRunner>();
            }
        }

        /// <summary>
        /// Raises, in posting order, every event posted before this frame.
        /// </summary>
        public static void DeliverPending()
        {
            int frame = Time.frameCount;
            List<PendingEvent> due = new List<PendingEvent>();
            for (int i = 0; i < s_pending.Count; ++i)
            {
                if (s_pending[i].PostedFrame < frame)
                {
                    due.Add(s_pending[i]);
                    s_pending.RemoveAt(i);
                    --i;
                }
            }

            PsdkState state = s_state;
            for (int i = 0; i < due.Count && state == s_state; ++i)
            {
                try
                {
                    due[i].Raise();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        /// <summary>
        /// The app life-cycle manager: a return from the background is reported on the next frame
        /// as a resume state chosen from the time spent away and SetConfigParams' limits.
        /// </summary>
        public static void OnApplicationPause(bool paused)
        {
            PsdkState state = s_state;
            if (state.SetupCalls == 0)
            {
                return;
            }

            if (paused)
            {
                state.PauseTime = Time.realtimeSinceStartup;
            }
            else if (state.PauseTime >= 0f)
            {
                float away = Time.realtimeSinceStartup - state.PauseTime;
                state.PauseTime = -1f;

                AppLifeCycleResumeState resumeState;
                if (away < state.MinimumBackgroundSeconds)
                {
                    resumeState = AppLifeCycleResumeState.ALCRS_NONE;
                }
                else if (away <= state.SessionDurationSeconds)
                {
                    resumeState = AppLifeCycleResumeState.ALCRS_RESUME;
                }
                else if (away <= state.ResetDurationSeconds)
                {
                    resumeState = AppLifeCycleResumeState.ALCRS_NEW_SESSION;
                }
                else
                {
                    resumeState = AppLifeCycleResumeState.ALCRS_RESTART_APP;
                }

                Post(() => PsdkEventSystem.Instance.RaiseResume(resumeState));
            }
        }
    }

    /// <summary>
    /// Hidden, kept across scene loads; delivers the stand-in's events each frame.
    /// </summary>
    internal sealed class PsdkStandInRunner : MonoBehaviour
    {
        private void Update()
        {
            PsdkStandIn.DeliverPending();
        }

        private void OnApplicationPause(bool paused)
        {
            PsdkStandIn.OnApplicationPause(paused);
        }
    }
}
