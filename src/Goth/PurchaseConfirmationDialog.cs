/*
 * Shows a confirmation for buying one item with one currency. Initialise sets up the currency
 * displays and subscribes to the back button. Each Refresh then shows one body icon for the item,
 * one currency display and button icon for the payment, and the cost. Confirm and cancel only play
 * a sound and raise their event, leaving dismissal to the handlers. Back raises the cancel event
 * like the cancel button, but without its sound.
 */
using UnityEngine;
using DG.Tweening;
using CoreFramework;
using TMPro;
using UnityEngine.UI;

namespace Goth
{
	public sealed class PurchaseConfirmationDialog : GothDialogView
	{
		public delegate void PurchaseDelegate(PurchaseConfirmationDialog dialogView);

		public event PurchaseDelegate OnPurchaseConfirmed;
		public event PurchaseDelegate OnPurchaseCancelled;

		/// <summary>
		/// Kept so that OnBackButtonPressed can unsubscribe itself.
		/// </summary>
		private BackButtonService		m_backButtonService		= null;

		// Info display items
		[SerializeField]
		private TextMeshProUGUI			m_textCost				= null;
		[SerializeField]
		private CurrencyUIItem			m_currencyUIGrind		= null;
		[SerializeField]
		private CurrencyUIItem			m_currencyUIPremium		= null;

		// Body icons
		[Header("Body icons")]
		[SerializeField]
		private GameObject				m_objectBodyIconGrind	= null;
		[SerializeField]
		private GameObject				m_objectBodyIconEnergy	= null;
		[SerializeField]
		private GameObject				m_objectBodyIconBoostHP	= null;
		[SerializeField]
		private GameObject				m_objectBodyIconBoostHoover	= null;
		[SerializeField]
		private GameObject				m_objectBodyIconBoostSeeker	= null;
		[SerializeField]
		private GameObject				m_objectBodyIconCharacterHank	= null;
		[SerializeField]
		private GameObject				m_objectBodyIconCharacterPedro	= null;
		[SerializeField]
		private GameObject				m_objectBodyIconCharacterWendy	= null;

		// Buy button currency icons
		[Header("Buy button currency icons")]
		[SerializeField]
		private GameObject				m_objectButtonIconPremium	= null;
		[SerializeField]
		private GameObject				m_objectButtonIconGrind		= null;


		protected override void Awake()
		{
			base.Awake();

			// Set cyrillic font if App uses it
			var fontAsset = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

			if (fontAsset != null)
			{
				m_textCost.font			= fontAsset;
			}
		}


		public void Initialise()
		{
			m_currencyUIGrind.Initialise(0);
			m_currencyUIPremium.Initialise(0);

			// Back button
			m_backButtonService = GlobalDirector.Service<BackButtonService>();
			// Each call adds another subscription. The only removal is in OnBackButtonPressed,
			// after it has raised a cancel.
			m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;
		}
				
		/// <summary>
		/// Every body and currency icon is hidden first, so a reused dialog never shows the
		/// previous item's icon alongside the new one; nor does it keep the previous push's
		/// handlers, as each opener subscribes after its push.
		/// </summary>
		public void Refresh(IAPType iapType, IAPType currencyItem, int currencyCost)
		{
			OnPurchaseConfirmed = null;
			OnPurchaseCancelled = null;

			// Set body icon
			m_objectBodyIconGrind.SetActive( false );
			m_objectBodyIconEnergy.SetActive( false );
			m_objectBodyIconBoostHP.SetActive( false );
			m_objectBodyIconBoostHoover.SetActive( false );
			m_objectBodyIconBoostSeeker.SetActive( false );
			m_objectBodyIconCharacterHank.SetActive( false );
			m_objectBodyIconCharacterPedro.SetActive( false );
			m_objectBodyIconCharacterWendy.SetActive( false );

			// An IAP type outside these cases logs an error and leaves every body icon hidden,
			// since all were switched off above. For example, a Premium item shows no body icon.
			switch (iapType)
			{
				case IAPType.Grind:
					m_objectBodyIconGrind.SetActive( true );
					break;

				// Both energy types share one icon.
				case IAPType.Energy:
				case IAPType.InfiniteEnergy:
					m_objectBodyIconEnergy.SetActive( true );
					break;
					
				case IAPType.BoostHoover:
					m_objectBodyIconBoostHoover.SetActive( true );
					break;

				case IAPType.BoostHP:
					m_objectBodyIconBoostHP.SetActive( true );
					break;

				case IAPType.BoostSeeker:
					m_objectBodyIconBoostSeeker.SetActive( true );
					break;

				case IAPType.CharacterHank:
					m_objectBodyIconCharacterHank.SetActive( true );
					break;

				case IAPType.CharacterPedro:
					m_objectBodyIconCharacterPedro.SetActive( true );
					break;

				case IAPType.CharacterWendy:
					m_objectBodyIconCharacterWendy.SetActive( true );
					break;

				default:
					Debug.LogErrorFormat("Unhandled IAP type: {0}", iapType);
					break;
			}

			// Set currency icon
			m_currencyUIGrind.gameObject.SetActive( false );
			m_currencyUIPremium.gameObject.SetActive( false );
			m_objectButtonIconPremium.SetActive( false );
			m_objectButtonIconGrind.SetActive( false );

			// Grind can be both the item and the payment because the two switches are independent.
			// Grind bought with Premium shows the grind body icon together with the premium
			// display and button icon.
			switch (currencyItem)
			{
				case IAPType.Premium:
					m_currencyUIPremium.gameObject.SetActive( true );
					m_objectButtonIconPremium.SetActive( true );
					break;
					
				case IAPType.Grind:
					m_currencyUIGrind.gameObject.SetActive( true );
					m_objectButtonIconGrind.SetActive( true );
					break;
					
				// An unknown currency logs an error and leaves both currency displays and both
				// button icons hidden, though the cost text is still written below.
				default:
					Debug.LogErrorFormat("Unhandled currency item IAP type: {0}", currencyItem);
					break;
			}

			m_textCost.text = currencyCost.ToString();
		}

		/// <summary>
		/// Plays the sound and raises the event but does not dismiss, so closing the dialog is up
		/// to the subscriber.
		/// </summary>
		public void ConfirmPurchase()
		{
			m_audioService.Play2DSound( "ButtonSelect_Positive" );

			if (OnPurchaseConfirmed != null)
			{
				OnPurchaseConfirmed(this);
			}
		}

		public void CancelPurchase()
		{
			m_audioService.Play2DSound( "ButtonSelect_Negative" );

			if (OnPurchaseCancelled != null)
			{
				OnPurchaseCancelled(this);
			}
		}
		
		protected override void OnBackButtonPressed()
		{
			// With no cancel handler the back press is ignored and the subscription is kept. A
			// later back press can then cancel once a handler is attached.
			if ( OnPurchaseCancelled != null )
			{
				OnPurchaseCancelled( this );

				m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
			}
		}

	}
}
