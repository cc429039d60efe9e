using CoreFramework;
using CoreFramework.Json;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Goth
{
	/// <summary>
	/// The revive offer shown when the player dies (the DeathCanvas prefab). The revive is paid
	/// here, with premium currency from the player bank or by watching a rewarded ad, and only a
	/// paid (or free) revive raises OnContinue. Quitting raises OnQuit and leads to the failed
	/// screen.
	/// </summary>
	public sealed class DeathUIController : MonoBehaviour
	{
		#region Constants

		private const string k_uiLocation = "popupLevelFailed";

		#endregion

		#region Events

		public event Action OnContinue;
		public event Action OnQuit;

		#endregion

		#region Fields (Serialised)

		[SerializeField] private TextMeshProUGUI m_textReviveCost = null;
		[SerializeField] private GameObject m_objectReviveCost = null;
		[SerializeField] private GameObject m_watchAdButton = null;
		[SerializeField] private CurrencyUIItem m_currencyUIPremium = null;

		#endregion

		#region Fields (Non-Serialised)

		private BankAccount m_account = null;
		private AdsService m_adsService = null;
		private IAPService m_iapService = null;
		private GothDialogService m_dialogService = null;
		private GothAudioService m_audioService = null;
		private AnalyticsService m_analyticsService = null;
		private BackButtonService m_backButtonService = null;

		private int m_levelNumber = 0;
		private int m_reviveCost = 0;

		/// <summary>
		/// Set once the player has chosen to revive or quit, so further taps on this showing do
		/// nothing (a second tap must not pay twice).
		/// </summary>
		private bool m_choiceMade = false;

		/// <summary>
		/// Set while a revive ad is playing; the result arrives later through OnReviveAdClosed.
		/// </summary>
		private bool m_waitingForAd = false;

		#endregion

		#region MonoBehaviour

		private void Awake()
		{
			// The Cyrillic font is swapped in only when the language service returns one.
			TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
			if (cyrillicFont != null)
			{
				m_textReviveCost.font = cyrillicFont;
			}
		}

		private void OnDestroy()
		{
			// Initialise may never have run, so the service can still be null here.
			if (m_backButtonService != null)
			{
				m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Must run before Show. levelNumber decides whether a rewarded ad may pay for the revive.
		/// </summary>
		public void Initialise(int levelNumber)
		{
			m_levelNumber = levelNumber;

			m_account = GlobalDirector.Service<BankService>().GetAccount(GothIdentifiers.k_accountPlayer);
			m_adsService = GlobalDirector.Service<AdsService>();
			m_iapService = GlobalDirector.Service<IAPService>();
			m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
			m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
			m_analyticsService = GlobalDirector.Service<AnalyticsService>();

			// Unsubscribing first means a repeated Initialise leaves exactly one handler attached.
			m_backButtonService = GlobalDirector.Service<BackButtonService>();
			m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
			m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;

			// The premium balance is shown with no maximum, as the debug menus show it.
			m_currencyUIPremium.Initialise(0);
		}

		/// <summary>
		/// Opens the offer for one death. A cost of 0 is a free revive.
		/// </summary>
		public void Show(int reviveCost)
		{
			m_reviveCost = reviveCost;
			m_choiceMade = false;
			m_waitingForAd = false;

			// A free revive shows no price on the revive button.
			m_textReviveCost.text = TextUtils.GetFormattedCurrencyString(m_reviveCost);
			m_objectReviveCost.SetActive(m_reviveCost > 0);

			gameObject.SetActive(true);
			m_watchAdButton.SetActive(CanReviveWithAd());
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// The revive button. A free revive continues at once; otherwise the cost is withdrawn in
		/// premium currency, and when the player cannot afford it the premium store opens and the
		/// offer stays up, so the player can buy and tap again.
		/// </summary>
		public void TriggerRevive()
		{
			if (m_choiceMade || m_waitingForAd)
			{
				return;
			}

			LogButtonClicked("revive");

			if (m_reviveCost <= 0)
			{
				m_audioService.Play2DSound("ButtonSelect_Positive");
				Continue();
				return;
			}

			if (!m_account.CanAfford(GothIdentifiers.k_currencyPremium, m_reviveCost))
			{
				m_analyticsService.LogParameter("buttonSource", "outOfGems");
				m_iapService.ShowStore(IAPType.Premium);
				return;
			}

			m_account.Withdraw(GothIdentifiers.k_currencyPremium, m_reviveCost);
			m_audioService.Play2DSound("PremiumCurrency");

			m_analyticsService.LogParameter("reviveType", "Premium");
			m_analyticsService.LogParameter("reviveCost", m_reviveCost);

			Dictionary<string, object> productsReceived = new Dictionary<string, object>()
			{
				{ "items", new List<object>() {
					AnalyticsUtils.CreateTransactionItem("revive", "revive", 1)
				} }
			};
			Dictionary<string, object> productsSpent = new Dictionary<string, object>()
			{
				{ "virtualCurrencies", new List<object>() {
					AnalyticsUtils.CreateVirtualCurrencyItem("hardcurrency", "PREMIUM", m_reviveCost)
				} }
			};
			m_analyticsService.LogTransaction("revive", productsReceived, productsSpent, null, "TRADE");

			Continue();
		}

		/// <summary>
		/// The watch-ad button: a fully watched revive ad pays for the revive. Ignored when no ad
		/// may be shown (not ready, playing, or the run's revive ads are used up).
		/// </summary>
		public void TriggerWatchAd()
		{
			if (m_choiceMade || m_waitingForAd || !CanReviveWithAd())
			{
				return;
			}

			m_audioService.Play2DSound("ButtonSelect_Positive");

			m_analyticsService.LogParameter("rvOrigin", "gameOver");
			m_analyticsService.LogParameter("rvType", "rvRevive");
			JsonDictionary parameters = new JsonDictionary();
			parameters.Add("rvImpression", 1);
			LogButtonClicked("watchAd", parameters);

			m_waitingForAd = true;
			m_adsService.ShowRewardedAd(AdsService.AdType.Revive, OnReviveAdClosed);
		}

		/// <summary>
		/// The quit button: no revive; the level controller moves on to the failed screen.
		/// </summary>
		public void TriggerQuit()
		{
			if (m_choiceMade || m_waitingForAd)
			{
				return;
			}

			LogButtonClicked("quit");
			m_audioService.Play2DSound("ButtonSelect_Negative");

			m_choiceMade = true;
			OnQuit.SafeInvoke();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Rewarded revives are offered from the first level that uses them, for a revive that
		/// costs something, while the ad service has an ad ready for the Revive type.
		/// </summary>
		private bool CanReviveWithAd()
		{
			return m_reviveCost > 0 &&
				m_levelNumber >= ReviveConfig.GetIndexOfFirstLevelWithRv() &&
				m_adsService.AreAdsReady() &&
				!m_adsService.IsAdPlaying() &&
				!m_adsService.IsAdTypeRegenerating(AdsService.AdType.Revive);
		}

		/// <summary>
		/// Only a fully watched ad revives. Otherwise the offer stays open and the player is told
		/// the ad could not be shown, as the other rewarded ads do.
		/// </summary>
		private void OnReviveAdClosed(bool success)
		{
			m_waitingForAd = false;

			if (success)
			{
				m_analyticsService.LogParameter("reviveType", "RV");
				m_analyticsService.LogParameter("reviveCost", 0);
				Continue();
			}
			else
			{
				LocalisationService localisationService = GlobalDirector.Service<LocalisationService>();
				string title = localisationService.GetLocalisedText("Game", "ConnectionUnavailableTitle");
				string body = localisationService.GetLocalisedText("Game", "ConnectionUnavailableBody");
				m_dialogService.PushSingleButtonDialog(title, body);
			}
		}

		/// <summary>
		/// The offer is closed before OnContinue is raised, so it is gone while the camera returns
		/// to the checkpoint.
		/// </summary>
		private void Continue()
		{
			m_choiceMade = true;
			Hide();
			OnContinue.SafeInvoke();
		}

		/// <summary>
		/// Back quits, as the quit button does, but only while this offer is the top-most thing
		/// open: a dialog or the store handles back itself.
		/// </summary>
		private void OnBackButtonPressed()
		{
			if (gameObject.activeSelf && !m_dialogService.AreDialogsOpen() &&
				!m_iapService.IsStoreOpen() && !m_iapService.WasStoreJustDismissed())
			{
				TriggerQuit();
			}
		}

		private void LogButtonClicked(string uiName, JsonDictionary parameters = null)
		{
			m_analyticsService.LogParameter("UIAction", "click");
			m_analyticsService.LogParameter("UIName", uiName);
			m_analyticsService.LogParameter("UILocation", string.Format("{0}_{1}", k_uiLocation, uiName));
			m_analyticsService.LogParameter("UIType", "button");
			m_analyticsService.LogEvent("uiInteraction", parameters);
		}

		#endregion
	}
}
