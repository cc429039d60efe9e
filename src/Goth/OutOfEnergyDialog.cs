/*
 * Shows the out-of-energy prompt. Initialise looks up the ads and localisation services, fills in
 * the energy cost and then calls Refresh, which clears old handlers and decides whether the ad
 * option is offered. The buy path dismisses the dialog before raising OnPurchaseConfirmed. The ad
 * path raises OnWatchAdConfirmed and leaves the dialog open for its handler to close.
 */
using UnityEngine;
using DG.Tweening;
using CoreFramework;
using TMPro;

namespace Goth
{
	public sealed class OutOfEnergyDialog : GothDialogView
	{
		public delegate void OutOfEnergyDelegate(OutOfEnergyDialog dialogView);

		public event OutOfEnergyDelegate OnPurchaseConfirmed;
		public event OutOfEnergyDelegate OnWatchAdConfirmed;

		[SerializeField]
		private EnergyUIItem	m_energyUI			= null;
		[SerializeField]
		private TextMeshProUGUI	m_textBuyCost		= null;
		[SerializeField]
		private TextMeshProUGUI	m_textBody			= null;
		[SerializeField]
		private GameObject		m_adsButton			= null;
		[SerializeField]
		private CurrencyUIItem	m_currencyUIPremium = null;

		/// <summary>
		/// Both services are set only in Initialise, and Refresh dereferences them, so Initialise
		/// has to run before the first Refresh.
		/// </summary>
		private AdsService				m_adsService			= null;
		private LocalisationService		m_localisationService	= null;


		protected override void Awake()
		{
			base.Awake();

			// Set cyrillic font if App uses it
			var fontAsset = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

			if (fontAsset != null)
			{
				m_textBuyCost.font	= fontAsset;
				m_textBody.font		= fontAsset;
			}
		}


		public void Initialise()
		{
			m_adsService			= GlobalDirector.Service<AdsService>();
			m_localisationService	= GlobalDirector.Service<LocalisationService>();

			m_energyUI.Initialise(false); // Don't animate on Initialise
			int energyCost = GlobalDirector.Service<GothDataService>().GetEnergyCost();
			m_textBuyCost.text = energyCost.ToString();

			m_currencyUIPremium.Initialise(0);

			Refresh();
		}

		public void Refresh()
		{
			// Refreshed on every push: handlers left by an earlier push (a refused purchase, a
			// dialog closed by back) are dropped, as each opener subscribes after its push.
			OnPurchaseConfirmed = null;
			OnWatchAdConfirmed = null;

			// The ad option needs a ready ad and a refill ad type that is not regenerating. When
			// the button is hidden, the body switches to the gems-only wording so it does not
			// mention a button that is gone.
			bool showAdsButton = m_adsService.AreAdsReady() && !m_adsService.IsAdTypeRegenerating( AdsService.AdType.RefillStamina );
			m_adsButton.SetActive( showAdsButton );

			if ( showAdsButton )
			{
				m_textBody.text = m_localisationService.GetLocalisedText( "Game", "OutOfStaminaBodyWatchOrGems" );
			}
			else
			{
				m_textBody.text = m_localisationService.GetLocalisedText( "Game", "OutOfStaminaBodyGemsOnly" );
			}
		}

		public void TriggerConfirmPurchase()
		{
			// Dismissing first goes through the override below, so the negative button sound plays
			// even on a confirmed purchase. The handler runs after dismissal has begun.
			TriggerDismiss();
			if (OnPurchaseConfirmed != null)
			{
				OnPurchaseConfirmed(this);
			}
		}

        /// <summary>
        /// Unlike the buy path this does not dismiss, so the subscriber decides when the dialog
        /// closes.
        /// </summary>
        public void TriggerWatchAd()
        {
            m_audioService.Play2DSound("ButtonSelect_Positive");
            if (OnWatchAdConfirmed != null)
            {
                OnWatchAdConfirmed(this);
            }
        }

        public override void TriggerDismiss()
        {
            m_audioService.Play2DSound("ButtonSelect_Negative");
            base.TriggerDismiss();
        }

    }
}
