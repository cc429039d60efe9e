using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using TabTale.Plugins.PSDK;

namespace Goth
{
	/// <summary>
	/// This service is responsible for checking for feature availability, and otherwise keeping track of general triggers
	/// </summary>
	public sealed class PsdkService : MonoSingleton<PsdkService>
	{
		/// <summary>
		/// Values are in seconds and are passed to the lifecycle manager along with a 10 second
		/// minimum background time.
		/// </summary>
		const int k_backgroundSessionDuration = 300;	//If the app enters the background for between 10 seconds and this number of seconds it's a resume
		const int k_backgroundResetDuration = 3600;		//If the app enters the background for more than this number of seconds it's a cold start

		/// <summary>
		/// Decision point name sent with every engagement request.
		/// </summary>
		private const string DECISION_POINT = "needGLD";

		private bool m_psdkReady = false;
		/// <summary>
		/// Starts true, so SplashShown reports true even before OnSplashRemoved fires.
		/// </summary>
		private bool m_splashShown = true;
		private bool m_registered = false;

		private DateTime m_suspendTime;
		private bool m_suspendTimeSet = false;

		private bool m_hasRequestedEngagement;
		private bool m_hasLoggedEngagementResponseStatus;

		public static event Action OnNewEngagementState;

        bool m_wasGdprConsentShown;

		public bool Initialise()
		{
			// Listeners are attached before Setup so that ready, consent and configuration events
			// raised during setup are not missed.
			RegisterEventListeners();

				if (!PSDKMgr.Instance.Setup(null, null))
			{
				Debug.LogError("PSDK failed to initialize.");
				return false;
			}
			else
			{
				IPsdkAppLifeCycleManager appLifeCycleManager = PSDKMgr.Instance.GetAppLifecycleManager();

				// Arguments are the session duration, the reset duration and a 10 second lower
				// bound. A background stay from 10 to 300 seconds resumes the session, and one
				// over 3600 seconds counts as a cold start.
				appLifeCycleManager.SetConfigParams(k_backgroundSessionDuration, k_backgroundResetDuration, 10);
				PSDKMgr.Instance.AppIsReady();
			}
			return true;
		}

		/// Property that lets external classes know whether PSDK is ready for use (analytics, foundation and banners)
		/// This does not mean that PlayerSDK is not completely ready, as it still needs to check for package version etc.
		/// but it means that you can use the PSDK to do things like logging analytics or showing banners
		public bool PsdkReady
		{
			get{ return m_psdkReady; }
		}


		/// <summary>
		/// Returns whether the splash screen has been shown already
		/// </summary>
		/// <value><c>true</c> if splash shown; otherwise, <c>false</c>.</value>
		public bool SplashShown
		{
			get{ return m_splashShown; }
		}

		#region Privacy
		/// <summary>
		/// Whether we need to show the “personalized ads/non personalized ads” button in settings
		/// </summary>
		public bool ShouldShowPrivacySettings()
		{
			var consentService = PSDKMgr.Instance.GetConsentService();
			return consentService.ShouldShowPrivacyPolicyOption();
		}

		/// <summary>
		/// Were personalized ads accepted
		/// </summary>
		public bool ArePersonalizedAdsAccepted()
		{
			var result = (PSDKMgr.Instance.GetConsentService().GetConsent() != ConsentType.NPA);
            return result;
		}

		/// <summary>
		/// Set consent to personalized ads
		/// </summary>
		public void AcceptPersonalizedAds()
		{
			UnityEngine.Debug.Log("Accepting personalized ads");
			PSDKMgr.Instance.GetConsentService().SetConsent(ConsentType.PA);
		}

		/// <summary>
		/// Set consent to non personalized ads
		/// </summary>
		public void RejectPersonalizedAds()
		{
			UnityEngine.Debug.Log("Rejecting personalized ads");
			PSDKMgr.Instance.GetConsentService().SetConsent(ConsentType.NPA);
		}

		/// <summary>
		/// Forget everything about this user (GDPR to be forgotten)
		/// </summary>
		public void ForgetUser()
		{
			PSDKMgr.Instance.GetConsentService().ForgetUser();
		}
		#endregion

		#region GameObject Overrides & Callbacks
		void OnDestroy()
		{
			if (m_registered == true)
			{
				UnregisterEventListeners();
			}
		}

		void OnApplicationPause()
		{
			// Records local time when the app pauses. OnPsdkResume only checks and clears the flag
			// set here.
			m_suspendTime = DateTime.Now;
			m_suspendTimeSet = true;
		}

		void OnApplicationResume()
		{
			// Nothing to do yet
		}
		#endregion

		#region Event Registration
		private void RegisterEventListeners()
		{

			if (PsdkSingleton<PsdkEventSystem>.Instance != null)
			{
				PsdkSingleton<PsdkEventSystem>.Instance.onPsdkReady += OnPsdkReady;
				PsdkSingleton<PsdkEventSystem>.Instance.onResumeEvent += OnPsdkResume;
				PsdkSingleton<PsdkEventSystem>.Instance.onSplashRemoved += OnSplashRemoved;
                PsdkSingleton<PsdkEventSystem>.Instance.OnRemoteConsentModeReadyEvent += OnRemoteConsentModeReady;
				PsdkSingleton<PsdkEventSystem>.Instance.onConfigurationLoaded += OnConfigurationLoaded;
				PsdkSingleton<PsdkEventSystem>.Instance.OnRequestEngagementCompleteEvent += OnEngagementRequestComplete;
				PsdkSingleton<PsdkEventSystem>.Instance.onLocationLoadedEvent += OnLocationLoaded;

				m_registered = true;
			}
		}

		private void UnregisterEventListeners()
		{
			if (PsdkSingleton<PsdkEventSystem>.Instance != null)
			{
				PsdkSingleton<PsdkEventSystem>.Instance.onPsdkReady -= OnPsdkReady;
				PsdkSingleton<PsdkEventSystem>.Instance.onResumeEvent -= OnPsdkResume;
				PsdkSingleton<PsdkEventSystem>.Instance.onSplashRemoved -= OnSplashRemoved;
                PsdkSingleton<PsdkEventSystem>.Instance.OnRemoteConsentModeReadyEvent -= OnRemoteConsentModeReady;
				PsdkSingleton<PsdkEventSystem>.Instance.onConfigurationLoaded -= OnConfigurationLoaded;
				PsdkSingleton<PsdkEventSystem>.Instance.OnRequestEngagementCompleteEvent -= OnEngagementRequestComplete;
				PsdkSingleton<PsdkEventSystem>.Instance.onLocationLoadedEvent -= OnLocationLoaded;

				m_registered = false;
			}
		}

		private void OnPsdkReady()
		{
			Debug.LogWarning("PsdkService - OnPsdkReady");

			m_psdkReady = true;

			IAPService iapService = GlobalDirector.Service<IAPService>();
			iapService.InitialiseBilling();

			LocationService locationService = GlobalDirector.Service<LocationService>();
			// The session start ad is attempted as soon as PSDK is ready. If it is not loaded yet,
			// OnLocationLoaded retries when it arrives.
			locationService.TryShowLocation(InterstitialLocation.SESSION_START);
		}

		private void OnLocationLoaded(string location, long attributes)
		{
			// Compared against the same name LocationService maps SESSION_START to. The two
			// strings must stay in step.
			if(location == "sessionStart")
			{
				LocationService locationService = GlobalDirector.Service<LocationService>();
				// This can run on every later load of sessionStart, not only the first one.
				locationService.TryShowLocation(InterstitialLocation.SESSION_START);
			}
		}

		private void OnPsdkResume(AppLifeCycleResumeState resumeState)
		{
			Debug.LogWarningFormat("PsdkService::OnPsdkResume - {0}", resumeState.ToString());
			// debug error added to catch reset during suspended state
			UnityEngine.Debug.LogError ("PsdkService::OnPsdkResume - :" + resumeState.ToString ());
            
            // Signals readiness again on every resume, whatever the resume state.
            PSDKMgr.Instance.AppIsReady();

			if (resumeState == AppLifeCycleResumeState.ALCRS_NEW_SESSION || resumeState == AppLifeCycleResumeState.ALCRS_RESUME)
			{
				if (m_suspendTimeSet == false)
				{
					return;
				}

				m_suspendTimeSet = false;
			}
		}

		/// <summary>
		/// Triggered when the PSDK splash is removed. The game is not initialized yet when this is called.
		/// </summary>
		private void OnSplashRemoved()
		{
			Debug.LogWarning("PsdkService - OnSplashRemoved");
			m_splashShown = true;
		}
        #endregion

		#region Engagement
		private void OnRemoteConsentModeReady(ConsentFormType consentFormType)
		{
			// The flag makes the consent dialog show at most once per run, even if consent mode is
			// reported more than once.
			if (consentFormType != ConsentFormType.NO_FORM && !m_wasGdprConsentShown)
			{
				m_wasGdprConsentShown = true;

				var dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
				// Dialog objects are created here first because this event can arrive before the
				// game has built its dialogs.
				dialogService.CreateDialogObjects();

				dialogService.PushGdprConsentDialog();
			}
		}

		private void OnConfigurationLoaded()
		{
			// The flag ensures only one engagement request loop starts, even when configuration
			// loads more than once.
			if (m_hasRequestedEngagement == false)
			{
				m_hasRequestedEngagement = true;
				StartCoroutine(RequestEngagement());
			}
		}

		private IEnumerator RequestEngagement()
		{
			var parameters = new Dictionary<string, object>
			{
				{ "excludeUser", EngagementState.ShouldExcludeUser() },
				{ "testName", "staminaCap" },
			};

			// Retries a failed request once a second, up to 20 tries. This gives about 20 seconds
			// before falling back to the default.
			for (int i = 0; i < 20; ++i)
			{
				var result = PSDKMgr.Instance.GetAnalyticsService().RequestEngagement(DECISION_POINT, parameters);
				if (result)
				{
					// On success the coroutine stops here. The actual response arrives later
					// through OnEngagementRequestComplete.
					yield break;
				}
				yield return new WaitForSeconds(1f);
			}

			//No luck after few retries, assume default
			var engagementInfo = new EngagementInfo()
			{
				gldVersion = "default",
				variantName = "default",
				isTimeOut = true,
			};

			SetEngagementInfo(engagementInfo);
		}

		private void OnEngagementRequestComplete(string decisionPoint, Dictionary<string, object> response)
		{
			var engagementInfo = GetEngagementInfo(response);
			SetEngagementInfo(engagementInfo);
		}

		private void SetEngagementInfo(EngagementInfo engagementInfo)
		{
			// The first engagement info wins. A late real response after a timeout default, or a
			// duplicate response, does not overwrite it.
			if (EngagementState.HasEngagementInfo == false)
			{
				EngagementState.SetEngagementInfo(engagementInfo.gldVersion, engagementInfo.variantName);
				OnNewEngagementState.SafeInvoke();
			}

			// The exclusion event is logged once per run, whichever path supplied the info.
			if (m_hasLoggedEngagementResponseStatus == false)
			{
				m_hasLoggedEngagementResponseStatus = true;
				LogEngagementEvent();
			}
		}

		private void LogEngagementEvent()
		{
			var analyticsService = GlobalDirector.Service<AnalyticsService>();
			analyticsService.LogParameter("excludeUser", EngagementState.ShouldExcludeUser());
			analyticsService.LogEvent("removeUsers", null, false);
		}

		private EngagementInfo GetEngagementInfo(Dictionary<string, object> response)
		{
			var gldVersion = "default";
			var variantName = "default";
			var isTimeOut = true;

			// Any missing key or wrong type leaves the remaining values at their defaults.
			// isTimeOut becomes false only once responseVariantName has been read.
			try
			{
				//verify it's not a default response
				var eventParams = response["eventParams"] as Dictionary<string, object>;
				variantName = eventParams["responseVariantName"] as string;

				isTimeOut = false;

				//override gldVersion if valid response to override with controller value
				var parameters = response["parameters"] as Dictionary<string, object>;
				gldVersion = parameters["gldVersion"] as string;

			}
			catch (Exception) { }

			//override isTimeOut if we have it
			try
			{
				// When present, isCachedResponse replaces the isTimeOut flag derived above. A
				// missing key or a non-bool value leaves it unchanged.
				isTimeOut = (bool)response["isCachedResponse"];
			}
			catch (Exception) { }

			return new EngagementInfo()
			{
				gldVersion = gldVersion,
				variantName = variantName,
				isTimeOut = isTimeOut
			};
		}
		#endregion

		#region AdLoader
		public void ShowBanners()
		{
			if (PSDKMgr.Instance.GetBannersService() != null)
			{
				PSDKMgr.Instance.GetBannersService().Show();
			}
		}

		public void HideBanners()
		{
			if (PSDKMgr.Instance.GetBannersService() != null)
			{
				PSDKMgr.Instance.GetBannersService().Hide();
			}
		}
		#endregion
	}
}
