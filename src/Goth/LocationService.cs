/*
 * Wraps the PSDK location manager to show interstitials by location name, with an overload that
 * maps InterstitialLocation values to those names. TryShowLocation stores a per-location
 * completion callback when it issues Show. OnClosed and OnShownFailed later fire and clear that
 * callback once the SDK reports the result. OnCompleteInitialisation subscribes those handlers to
 * the PSDK event system, and OnUnregister removes them. Until initialisation runs, stored
 * callbacks are never fired.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using MathRandom = System.Random;
using TabTale.Plugins.PSDK;
using TabTale;

namespace Goth
{
	/// <summary>
	/// This service is responsible for everything to do with interstitials
	/// </summary>
	public sealed class LocationService : Service
	{
		/// <summary>
		/// Maps each InterstitialLocation to the string the location manager expects. A value
		/// missing from this table is logged as an error by InterstitialLocationToString.
		/// </summary>
		private readonly Dictionary<InterstitialLocation, string> k_interstitialLocationStrings;

		/// <summary>
		/// Holds, per location string, the callback from the latest successful TryShowLocation.
		/// Entries are set to null after firing rather than removed.
		/// </summary>
		private Dictionary<string, Action> m_onCompleteDict = new Dictionary<string, Action>();

		public LocationService() :
			base()
		{
			k_interstitialLocationStrings = new Dictionary<InterstitialLocation, string>()
			{
				{ InterstitialLocation.SESSION_START, "sessionStart" },
				{ InterstitialLocation.SCENE_TRANSITIONS, "sceneTransitions" },
				{ InterstitialLocation.ACHIEVEMENT_WON, "achievementWon" },
				{ InterstitialLocation.BACK_TO_MAIN_MENU, "backToMainMenu" },
				{ InterstitialLocation.FAIL, "fail" },
				{ InterstitialLocation.GENERIC_LOCATION, "genericLocation" },
				{ InterstitialLocation.IN_SCENE, "inScene" },
				{ InterstitialLocation.POST_LEVEL, "postLevel" },
				{ InterstitialLocation.PRE_LEVEL, "preLevel" },
				{ InterstitialLocation.REPLAY_LEVEL, "replayLevel" },
				{ InterstitialLocation.RETRY, "retry" },
			};
		}

		/// <summary>
		/// Returns whether the location specified is ready
		/// </summary>
		/// <param name="location">Location.</param>
		public bool IsLocationReady(string location)
		{
			// Reports not ready when the location manager is unavailable, instead of throwing.
			var isLocationReady = false;

			var locationService = PSDKMgr.Instance.GetLocationManagerService();
			if (locationService != null)
			{
				isLocationReady = locationService.IsLocationReady(location);
			}

			return isLocationReady;
		}

		/// <summary>
		/// Is an interstitial currently on-screen
		/// </summary>
		public bool IsShowing()
		{
			// Reports false when the location manager is unavailable, so callers treat that case
			// as nothing being shown.
			var isViewVisible = false;

			var locationService = PSDKMgr.Instance.GetLocationManagerService();
			if (locationService != null)
			{
				isViewVisible = locationService.IsViewVisible();
			}

			return isViewVisible;
		}

		/// <summary>
		/// Reports an interstitial being shown
		/// </summary>
		/// <param name="location">Location.</param>
		public void ReportLocation(string location)
		{
			var locationService = PSDKMgr.Instance.GetLocationManagerService();
			if (locationService != null)
			{
				locationService.ReportLocation(location);
			}
		}

		/// <summary>
		/// Trigger the location specified to open, if available
		/// </summary>
		/// <returns>The show location.</returns>
		/// <param name="location">Location.</param>
		/// <param name="onComplete">On complete.</param>
		public bool TryShowLocation(InterstitialLocation location, Action onComplete = null)
		{
			// An unmapped value reaches the string overload as null, because TryGetValue
			// overwrites the initial empty string.
			var locationString = InterstitialLocationToString(location);
			return TryShowLocation(locationString, onComplete);
		}

		/// <summary>
		/// Try to show a location by name
		/// </summary>
		/// <param name="location">Location.</param>
		/// <param name="onComplete">On complete.</param>
		public bool TryShowLocation(string location, Action onComplete = null)
		{
			// Three checks run in order, each with its own warning: the location is ready, no
			// interstitial is already visible, and the manager can be fetched.
			bool didShow = false;
			if (IsLocationReady(location))
			{
				if (IsShowing() == false)
				{
					var locationService = PSDKMgr.Instance.GetLocationManagerService();
					if (locationService != null)
					{
						locationService.Show(location);

						// Storing by location means a second successful show of the same location
						// replaces the earlier callback.
						m_onCompleteDict[location] = onComplete;

						didShow = true;
					}
					else
					{
						UnityEngine.Debug.LogWarning("Unable to fetch location service ");
					}
				}
				else
				{
					UnityEngine.Debug.LogWarning("Location already showing");
				}
			}
			else
			{
				UnityEngine.Debug.LogWarning("Locations not loaded");
			}

			// On every failure path the callback runs immediately, so callers continue their flow
			// whether or not an interstitial appeared.
			if(didShow == false)
			{
				onComplete.SafeInvoke();
			}
			return didShow;
		}

		public override void OnCompleteInitialisation()
		{
			// Without these subscriptions, callbacks stored by TryShowLocation never fire.
			PsdkSingleton<PsdkEventSystem>.Instance.onClosedEvent += OnClosed;
			PsdkSingleton<PsdkEventSystem>.Instance.onLocationFailedEvent += OnLocationFailed;
			PsdkSingleton<PsdkEventSystem>.Instance.onLocationLoadedEvent += OnLocationLoaded;
			PsdkSingleton<PsdkEventSystem>.Instance.onShownEvent += OnShown;
			PsdkSingleton<PsdkEventSystem>.Instance.onShownFailedEvent += OnShownFailed;
		}

		public override void OnUnregister()
		{
			// The event system may already be gone during shutdown, so it is checked before
			// unsubscribing.
			var eventSystem = PsdkSingleton<PsdkEventSystem>.Instance;
			if (eventSystem != null)
			{
				eventSystem.onClosedEvent -= OnClosed;
				eventSystem.onLocationFailedEvent -= OnLocationFailed;
				eventSystem.onLocationLoadedEvent -= OnLocationLoaded;
				eventSystem.onShownEvent -= OnShown;
				eventSystem.onShownFailedEvent -= OnShownFailed;
			}
		}

		private void OnClosed(string location, long attributes)
		{
			// Closing the interstitial ends the show and releases the caller's callback.
			TriggerLocationComplete(location);
		}

		private void OnLocationFailed(string location, string message)
		{
			UnityEngine.Debug.LogErrorFormat("Failed to load location: {0} - {1}", location, message);
		}

		private void OnLocationLoaded(string location, long attributes)
		{
		}

		private void OnShown(string location, long attributes)
		{
		}

		private void OnShownFailed(string location, long attributes)
		{
			// A failed show also fires the callback, so a caller does not wait on an interstitial
			// that never appears.
			TriggerLocationComplete(location);
		}

		private void TriggerLocationComplete(string location)
		{
			// Only locations shown through TryShowLocation have entries. Nulling the entry stops a
			// later close event from repeating the same callback.
			if(m_onCompleteDict.ContainsKey(location))
			{
				m_onCompleteDict[location].SafeInvoke();
				m_onCompleteDict[location] = null;
			}
		}

		private string InterstitialLocationToString(InterstitialLocation location)
		{
			var result = string.Empty;
			// On a miss the location is logged and null is returned.
			if (k_interstitialLocationStrings.TryGetValue(location, out result) == false)
			{
				UnityEngine.Debug.LogErrorFormat("No string available for location: {0}", location);
			}

			return result;
		}
	}
}
