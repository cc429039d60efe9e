/*
 * Shows the offer to finish a renovation early, either for premium currency or by watching an ad.
 * Refresh writes the cost and shows the ad button only when an ad can be played. Each of the three
 * actions plays its sound and raises its own event, then passes the dialog to gm.DismissDialog, so
 * subscribers run first; TriggerBuy and TriggerBack also log an analytics click before that.
 * TriggerDismiss only plays the negative sound and raises no event.
 */
using UnityEngine;
using CoreFramework;
using CoreFramework.Json;
using TMPro;

namespace Goth
{
    public sealed class RushRenovationDialog : GothDialogView
    {
        public delegate void RushRenovationDelegate(RushRenovationDialog dialogView);

        public event RushRenovationDelegate OnPurchaseConfirmed;
        public event RushRenovationDelegate OnWatchAdConfirmed;
        public event RushRenovationDelegate OnPurchaseCancelled;

        [SerializeField]
        private TextMeshProUGUI m_textRushCost = null;
        
        [SerializeField]
        private GameObject m_watchAdButton = null;

        /// <summary>
        /// Fetched on the first Refresh and kept for later ones.
        /// </summary>
        private AdsService m_adsService = null;

        protected override void Awake()
        {
            base.Awake();

            // Set cyrillic font if App uses it
            var fontAsset = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

            if (fontAsset != null)
            {
                m_textRushCost.font = fontAsset;
            }
        }

        /// <summary>
        /// Closes through the base without raising OnPurchaseCancelled; only TriggerBack raises it.
        /// </summary>
        public override void TriggerDismiss()
        {
            m_audioService.Play2DSound("ButtonSelect_Negative");
            base.TriggerDismiss();
        }

        public void Refresh(int premiumCost)
        {
            m_textRushCost.text = premiumCost.ToString();

            if (m_adsService == null)
            {
                m_adsService = GlobalDirector.Service<AdsService>();
            }

            // Follows the regeneration state of the rush ad type, the ad that TriggerWatchAd plays.
            bool showAdsButton = m_adsService.AreAdsReady() && !m_adsService.IsAdTypeRegenerating(AdsService.AdType.RushBuild);
            m_watchAdButton.SetActive(showAdsButton);
        }

        public void TriggerWatchAd()
        {
            m_audioService.Play2DSound("ButtonSelect_Positive");

            if (OnWatchAdConfirmed != null)
            {
                OnWatchAdConfirmed(this);
            }

            gm.DismissDialog(this);
        }

        /// <summary>
        /// The mission parameters are logged before the shared click parameters, all ahead of the
        /// uiInteraction event. The location string comes out as popupRushDecoration_renovateRush.
        /// </summary>
        public void TriggerBuy()
		{			
			// Analytics
			m_analyticsService.LogParameter("missionID", "NA");
			m_analyticsService.LogParameter("missionName", "hotelRenovation");
			m_analyticsService.LogParameter("missionType", "regular");

			m_analyticsService.LogParameter("UIAction", "click");
			string nameItem = "renovateRush";
			m_analyticsService.LogParameter("UIName", nameItem);
			string locationItem = string.Format("{0}_{1}", "popupRushDecoration", nameItem);
			m_analyticsService.LogParameter("UILocation", locationItem);
			m_analyticsService.LogParameter("UIType", "button"); //can be: button, toggle, checkbox, dragdrop, tab, long press, closeButton, joystick, doubleButton)
			m_analyticsService.LogEvent("uiInteraction");

			m_audioService.Play2DSound("ButtonSelect_Positive");

            if (OnPurchaseConfirmed != null)
            {
                OnPurchaseConfirmed(this);
            }

            gm.DismissDialog( this );
        }

        /// <summary>
        /// Mirrors TriggerBuy's analytics with UIName close and UIType closeButton, which gives the
        /// location popupRushDecoration_close. It then raises the cancel event instead of the
        /// purchase event.
        /// </summary>
        public void TriggerBack()
        {
			// Analytics
			m_analyticsService.LogParameter("missionID", "NA");
			m_analyticsService.LogParameter("missionName", "hotelRenovation");
			m_analyticsService.LogParameter("missionType", "regular");

			m_analyticsService.LogParameter("UIAction", "click");
			string nameItem = "close";
			m_analyticsService.LogParameter("UIName", nameItem);
			string locationItem = string.Format("{0}_{1}", "popupRushDecoration", nameItem);
			m_analyticsService.LogParameter("UILocation", locationItem);
			m_analyticsService.LogParameter("UIType", "closeButton"); //can be: button, toggle, checkbox, dragdrop, tab, long press, closeButton, joystick, doubleButton)
			m_analyticsService.LogEvent("uiInteraction");

			m_audioService.Play2DSound( "ButtonSelect_Negative" );

            if ( OnPurchaseCancelled != null )
            {
                OnPurchaseCancelled(this);
            }

            gm.DismissDialog( this );
        }
    }
}
