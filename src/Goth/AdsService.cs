/*
 * Wraps the PSDK rewarded-ad and banner services for the game. ShowRewardedAd starts an ad only
 * when the PSDK has reported one ready, none is playing and the requested reward is not blocked;
 * it then keeps the ad type and the caller's callback until the PSDK close event reaches
 * OnAdDidClose. OnAdDidClose starts the matching cooldown or counts a revive, saves, and reports
 * the result. Readiness and banner visibility come from PSDK events subscribed in
 * OnCompleteInitialisation, which also sets the analytics reference and the cooldown lengths, so
 * it must run before any ad is shown. The enabled flag and the cooldown end times persist through
 * SaveDataService as an encrypted JSON file.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using System.Xml;
using TabTale.Plugins.PSDK;
using UnityEngine;


namespace Goth
{
	public sealed class AdsService : Service, ISavable, ISerializable
	{
		public enum AdType
		{
			None,
			RefillStamina,
			RushBuild,
			Revive,
			LootBox,
			DoubleGrind,
			FreeRun
		}

		/// <summary>
		/// Static hooks raised around rewarded ads: OnAdWillStart fires just before ShowAd is
		/// requested, and OnAdCompleted fires on every close event, whether or not the reward was
		/// earned.
		/// </summary>
		public static Action OnAdWillStart;
		public static Action OnAdCompleted;

		/// <summary>
		/// Persistent save file name used by both FileSystem and SaveDataService, read and written
		/// with encryption per k_encrypted.
		/// </summary>
		private const string k_filePath = "AdsData.json"; 

		private const string k_filePathServiceData = "Metadata/Ads/AdsData";

		private const string k_keyAdsEnabled = "AdsEnabled";
		/// <summary>
		/// The three cooldown keys serve two sources: in the save file they hold end times as
		/// round-trip date strings, and in the bundled config they hold cooldown lengths as integer
		/// seconds.
		/// </summary>
		private const string k_keyStaminaRefillCooldown = "StaminaRefillCooldown";
		private const string k_keyRushBuildTimerCooldown = "RushBuildTimerCooldown";
		private const string k_keyReviveAdCooldown = "ReviveAdCooldown";

		/// <summary>
		/// Fallback cooldown in seconds, used when the config asset is missing; 3600 s becomes a
		/// one-hour TimeSpan.
		/// </summary>
		private const int k_defaultAdWaitTime = 3600;

		private const bool k_encrypted = true;

		private bool m_adsEnabled = true;

		/// <summary>
		/// Set to true only by the PSDK shown event, not by ShowBanners; HideBanners and the failed
		/// event clear it.
		/// </summary>
		private bool m_bannerShowing = false;
		/// <summary>
		/// Mirrors the last PSDK ready or not-ready event and stays false until the first ready
		/// event arrives.
		/// </summary>
		private bool m_adsReady = false;

		/// <summary>
		/// UTC instants until which each ad type is blocked. MinValue is always in the past, so an
		/// untouched type reports as available.
		/// </summary>
		private DateTime m_timeStaminaRefillEnd = DateTime.MinValue;
		private DateTime m_timeRushBuildEnd = DateTime.MinValue;
		private DateTime m_timeReviveAdEnd = DateTime.MinValue;

		/// <summary>
		/// OnAdDidClose adds these spans to the current time, so LoadServiceData must have replaced
		/// their initial MinValue values first.
		/// </summary>
		private TimeSpan m_staminaRefillTimeSpan = TimeSpan.MinValue;
		private TimeSpan m_rushBuildTimeSpan = TimeSpan.MinValue;
		private TimeSpan m_reviveAdTimeSpan = TimeSpan.MinValue;

		/// <summary>
		/// Type and callback of the ad in flight; ShowRewardedAd sets them and OnAdDidClose
		/// consumes them.
		/// </summary>
		private AdType m_currentAdType = AdType.None;
		private Action<bool> m_adResultDelegate = null;
		private AnalyticsService m_analyticsService = null;

		/// <summary>
		/// Revives granted by ads since the last mission start, compared against the per-run
		/// allowance in IsAdTypeRegenerating.
		/// </summary>
		private int m_revivesUsedInCurrentRun = 0;

		public AdsService()
		{
			// Registration happens at construction, so SaveDataService must already be reachable
			// through GlobalDirector.
			RegisterSavable();
		}

		/// <summary>
		/// Every refusal path calls resultDelegate with false immediately, while a started ad
		/// defers the call to OnAdDidClose. Uses m_analyticsService, which OnCompleteInitialisation
		/// sets.
		/// </summary>
		public void ShowRewardedAd(AdType adType, Action<bool> resultDelegate)
		{
			if(AreAdsReady() && !IsAdPlaying() && !IsAdTypeRegenerating(adType))
			{
				IPsdkRewardedAds rewardedAds = PSDKMgr.Instance.GetRewardedAdsService ();
				if (rewardedAds != null) {
					m_analyticsService.LogEvent("rvWatched");
					m_currentAdType = adType;
					m_adResultDelegate = resultDelegate;
					OnAdWillStart.SafeInvoke();
					rewardedAds.ShowAd ();
				} else {
					Debug.LogWarning ("Rewarded Ads Service unavailable");
					resultDelegate.SafeInvoke (false);
				}
			}
			else
			{
				Debug.LogWarning ("Rewarded Ad not available");
				resultDelegate.SafeInvoke (false);
			}
		}

		public bool IsBannerShowing()
		{
			return m_bannerShowing;
		}

		public void ShowBanners()
		{
			// Only asks the PSDK to show a banner; the showing flag changes later, when
			// OnBannerShownEvent fires.
			if (!m_bannerShowing) {
				IPsdkBanners banners = PSDKMgr.Instance.GetBannersService ();
				if (banners != null) {
					banners.Show ();
				} else {
					Debug.LogWarning ("Banner service unavailable");
				}
			} else {
				Debug.LogWarning ("Cannot show banner - already showing");
			}
		}

		public void HideBanners()
		{
			if (m_bannerShowing) {
				IPsdkBanners banners = PSDKMgr.Instance.GetBannersService ();
				if (banners != null) {
					banners.Hide ();
					m_bannerShowing = false;
				} else {
					Debug.LogWarning ("Banner service unavailable");
				}
			} else {
				Debug.LogWarning ("Cannot hide banner - already hidden");
			}
		}

		public bool AreAdsReady()
		{
			return m_adsReady;
		}

		public bool IsAdPlaying()
		{
			bool isAdPlaying = false;

			IPsdkRewardedAds rewardedAds = PSDKMgr.Instance.GetRewardedAdsService ();
			if (rewardedAds != null) {
				isAdPlaying = rewardedAds.IsAdPlaying ();
			}

			return isAdPlaying;
		}

		public void DisableAdsPermanently()
		{
			m_adsEnabled = false;
			// Saving before hiding means the disabled flag is stored even when no banner is
			// showing and HideBanners only logs a warning.
			Save ();
			HideBanners ();
		}

		public bool AreAdsEnabled()
		{
			return m_adsEnabled;
		}

		/// <summary>
		/// True means the ad cannot be offered now. Stamina and rush-build use time cooldowns,
		/// while revive uses a per-run count: with an allowance of 2 and 2 revives used, remaining
		/// is 0 and this returns true. None, LootBox, DoubleGrind and FreeRun are never blocked
		/// here.
		/// </summary>
		public bool IsAdTypeRegenerating(AdType adType)
		{
			bool regenerating = false;

			switch (adType)
			{
				case AdType.RefillStamina:
				{
					regenerating = m_timeStaminaRefillEnd > DateTime.UtcNow;
					break;
				}
				case AdType.Revive:
				{
					int remaining = ReviveConfig.GetReviveCountPerRun() - m_revivesUsedInCurrentRun;
					regenerating = (remaining <= 0);
					break;
				}
				case AdType.RushBuild:
				{
					regenerating = m_timeRushBuildEnd > DateTime.UtcNow;
					break;
				}
				case AdType.DoubleGrind:
				case AdType.FreeRun:
				{
					break;
				}
			}

			return regenerating;
		}

		public object Serialize()
		{
			// RoundtripKind keeps the UTC kind through reloading, so comparisons with
			// DateTime.UtcNow still hold after a restart.
			JsonDictionary data = new JsonDictionary()
			{
				{ k_keyAdsEnabled, m_adsEnabled },
				{ k_keyStaminaRefillCooldown, XmlConvert.ToString(m_timeStaminaRefillEnd,XmlDateTimeSerializationMode.RoundtripKind)},
				{ k_keyRushBuildTimerCooldown, XmlConvert.ToString(m_timeRushBuildEnd,XmlDateTimeSerializationMode.RoundtripKind)},
				{ k_keyReviveAdCooldown, XmlConvert.ToString(m_timeReviveAdEnd,XmlDateTimeSerializationMode.RoundtripKind)},
			};
			return data;
		}

		public void Deserialize(object data)
		{
			Dictionary<string, object> dict = data.AsDictionary();
			// A missing enabled flag defaults to true, but each cooldown key is required and
			// asserts when absent.
			m_adsEnabled = dict.GetValueOrDefault(k_keyAdsEnabled, true).AsBool ();

			m_timeStaminaRefillEnd = XmlConvert.ToDateTime(dict.GetValueOrAssert(k_keyStaminaRefillCooldown).AsString(),XmlDateTimeSerializationMode.RoundtripKind);
			m_timeRushBuildEnd = XmlConvert.ToDateTime(dict.GetValueOrAssert(k_keyRushBuildTimerCooldown).AsString(),XmlDateTimeSerializationMode.RoundtripKind);
			m_timeReviveAdEnd = XmlConvert.ToDateTime(dict.GetValueOrAssert(k_keyReviveAdCooldown).AsString(),XmlDateTimeSerializationMode.RoundtripKind);
		}

		public bool Load()
		{
			// When no save file exists this returns false and leaves every field unchanged.
			bool dataExists = false;

			if(FileSystem.DoesFileExist(k_filePath,FileSystem.Location.Persistent))
			{
				Dictionary<string, object> dict = JsonWrapper.ParseJsonFile(k_filePath,k_encrypted);

				Deserialize(dict);
				dataExists = true;
			}

			return dataExists;
		}

		public void Save(bool immediate = false)
		{			
			Dictionary<string, object> data = Serialize() as Dictionary<string, object>;
			GlobalDirector.Service<SaveDataService>().Save(k_filePath,data,immediate,k_encrypted);
		}

		public void RegisterSavable()
		{
			GlobalDirector.Service<SaveDataService>().RegisterSavable(this);
		}

		public void LoadDefaultData()
		{
			// Resets only the enabled flag; cooldown end times keep their current values.
			m_adsEnabled = true;
		}

		public string GetRelativeFilePath()
		{
			return k_filePath;
		}

		public override void OnCompleteInitialisation()
		{
			PsdkEventSystem eventSystem = PsdkSingleton<PsdkEventSystem>.Instance;
			// Without the PSDK event system no ready event ever arrives, so m_adsReady stays false
			// and ShowRewardedAd refuses every request.
			if (eventSystem != null) {
				eventSystem.onRewardedAdDidClosedWithResultEvent += OnAdDidClose;
				eventSystem.onRewardedAdIsNotReadyEvent += OnAdIsNotReady;
				eventSystem.onRewardedAdIsReadyEvent += OnAdIsReady;

				eventSystem.onBannerFailedEvent += OnBannerFailedEvent;
				eventSystem.onBannerShownEvent += OnBannerShownEvent;
			}

			m_analyticsService = GlobalDirector.Service<AnalyticsService> ();

			LevelLocalDirector.OnMissionStarted += OnMissionStarted;

			//Load static service data from resources
			LoadServiceData();
		}

		public override void OnUnregister()
		{
			PsdkEventSystem eventSystem = PsdkSingleton<PsdkEventSystem>.Instance;
			if (eventSystem != null) {
				// Removes exactly the handlers added in OnCompleteInitialisation.
				eventSystem.onRewardedAdDidClosedWithResultEvent -= OnAdDidClose;
				eventSystem.onRewardedAdIsNotReadyEvent -= OnAdIsNotReady;
				eventSystem.onRewardedAdIsReadyEvent -= OnAdIsReady;

				eventSystem.onBannerFailedEvent -= OnBannerFailedEvent;
				eventSystem.onBannerShownEvent -= OnBannerShownEvent;
			}

			LevelLocalDirector.OnMissionStarted -= OnMissionStarted;
		}

		/// <summary>
		/// Only a successful result applies the reward bookkeeping, clears the current type and
		/// saves; listeners and the stored callback hear the result either way. For example, with a
		/// 1800 s stamina cooldown, a successful stamina ad blocks stamina ads for 30 minutes from
		/// this call.
		/// </summary>
		private void OnAdDidClose(bool result)
		{
			if(result)
			{
				switch (m_currentAdType)
				{
					case AdType.RefillStamina:
					{
						m_timeStaminaRefillEnd = DateTime.UtcNow + m_staminaRefillTimeSpan;
						break;
					}
					case AdType.Revive:
					{
						m_revivesUsedInCurrentRun++;
						break;
					}
					case AdType.RushBuild:
					{
						m_timeRushBuildEnd = DateTime.UtcNow + m_rushBuildTimeSpan;
						break;
					}
					case AdType.DoubleGrind:
					case AdType.FreeRun:
					{
						break;
					}
					// Reached for None and LootBox, which have no bookkeeping here.
					default:
					{
						Debug.LogWarning ("Unhandled AdType: " + m_currentAdType.ToString ());
						break;
					}
				}

				m_currentAdType = AdType.None;
				Save();
			}
			OnAdCompleted.SafeInvoke ();
			m_adResultDelegate.SafeInvoke (result);
		}

		private void OnAdIsReady()
		{
			m_adsReady = true;
		}

		private void OnAdIsNotReady()
		{
			m_adsReady = false;
		}

		private void OnBannerFailedEvent()
		{
			m_bannerShowing = false;
		}

		private void OnBannerShownEvent()
		{
			m_bannerShowing = true;
		}

		private void LoadServiceData()
		{
			TextAsset asset = Resources.Load(k_filePathServiceData) as TextAsset;
			// A missing asset gives all three spans the one-hour default. When the asset is
			// present, each key is required and its integer is read as seconds, so 1800 becomes 30
			// minutes.
			if(asset == null)
			{
				Debug.LogErrorFormat("Failed to load AdsService data from '{0}'",k_filePathServiceData);
				m_staminaRefillTimeSpan = new TimeSpan(0,0,k_defaultAdWaitTime);
				m_rushBuildTimeSpan = new TimeSpan(0,0,k_defaultAdWaitTime);
				m_reviveAdTimeSpan = new TimeSpan(0,0,k_defaultAdWaitTime);
			}
			else
			{
				object objectData = JsonWrapper.ParseJsonFromTextAsset(asset);
				Dictionary<string,object> dict = JsonWrapper.AsDictionary(objectData);

				int value = dict.GetValueOrAssert(k_keyStaminaRefillCooldown).AsInt();
				m_staminaRefillTimeSpan = new TimeSpan(0,0,value);

				value = dict.GetValueOrAssert(k_keyRushBuildTimerCooldown).AsInt();
				m_rushBuildTimeSpan = new TimeSpan(0,0,value);

				value = dict.GetValueOrAssert(k_keyReviveAdCooldown).AsInt();
				m_reviveAdTimeSpan = new TimeSpan(0,0,value);
			}
		}

		/// <summary>
		/// Clearing the count at each mission start makes the revive allowance per run.
		/// </summary>
		private void OnMissionStarted()
		{
			m_revivesUsedInCurrentRun = 0;
		}
	}
}
