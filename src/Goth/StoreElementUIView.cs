/*
 * Renders one store tile from an IAPData: localised name, large icon, price in premium currency or
 * as a formatted real-money cost, a contents panel, a rosette badge, pack contents text and buy or
 * unavailable buttons. The owning StoreUIController calls Initialise once and then Refresh for
 * each item; Refresh must run before TriggerClicked or ToggleInfo, which read the stored
 * m_iapData. A buy click logs analytics and hands the item back to the store controller for
 * purchase, while an info click is raised as an event for listeners. Icon and rosette prefabs are
 * loaded by path and instantiated under their containers, replacing the previous instance.
 */
namespace Goth
{
	using CoreFramework;
	using System;
	using System.Collections.Generic;
	using System.Text;
	using TMPro;
	using UnityEngine;

	public sealed class StoreElementUIView : MonoBehaviour
	{
		public const string k_prefabDirectoryIAPIcons = "Prefabs/UI/Store/IAPIcons/";
		public const string k_prefabPathRosetteBestValue = "Prefabs/UI/Store/Rosettes/RosetteBestValue";
		public const string k_prefabPathRosetteMostPopular = "Prefabs/UI/Store/Rosettes/RosetteMostPopular";

		/// <summary>
		/// Rosette types missing from this map, other than None, only log an error in
		/// RefreshRosette and show no badge.
		/// </summary>
		private static Dictionary<IAPData.RosetteType, string> k_rosetteDict = new Dictionary<IAPData.RosetteType, string>
		{
			{IAPData.RosetteType.BestValue, k_prefabPathRosetteBestValue},
			{IAPData.RosetteType.MostPopular, k_prefabPathRosetteMostPopular}
		};

		[SerializeField]
		private TextMeshProUGUI			m_textItemName			= null;
		[SerializeField]
		private Transform				m_containerRosettes		= null;
		[SerializeField]
		private GameObject				m_objectContentsPanel	= null;
		[SerializeField]
		private Transform				m_containerLargeIcon	= null;

		[SerializeField]
		private GameObject				m_objectPremiumCost		= null;
		[SerializeField]
		private TextMeshProUGUI			m_textPremiumCost		= null;

		[SerializeField]
		private GameObject				m_objectRWCCost			= null;
		[SerializeField]
		private TextMeshProUGUI			m_textRWCCost			= null;

		[SerializeField]
		private TextMeshProUGUI			m_textContentAmount		= null;

		[SerializeField]
		private GameObject				m_objectInfoButton		= null;
		
		[SerializeField]
		private TextMeshProUGUI			m_textPackContents		= null;
		
		[SerializeField]
		private GameObject				m_objectBuyButton		= null;
		[SerializeField]
		private GameObject				m_objectUnavailableButton = null;

		[Header("Content icons")]
		[SerializeField]
		private GameObject				m_objectContentIconEnergy		= null;
		[SerializeField]
		private GameObject				m_objectContentIconGrind		= null;
		[SerializeField]
		private GameObject				m_objectContentIconPremium		= null;

		/// <summary>
		/// Remembered so RefreshLargeIcon rebuilds the icon only when the prefab name changes.
		/// </summary>
		private string					m_prefabPathCurrentLargeIcon	= null;
		private GameObject				m_objectLargeIcon				= null;
		private GameObject				m_objectRosette					= null;

		private IAPData.RosetteType		m_currentRosetteType			= IAPData.RosetteType.None;

		private StoreUIController		m_storeController				= null;
		private LocalisationService		m_localisationService			= null;
		private AnalyticsService		m_analyticsService				= null;
		private IAPService				m_iapService					= null;
		private IAPData					m_iapData						= null;

		private bool					m_showingInfo					= false;
		private CurrencyItem energyItem;
		
		private StringBuilder					m_stringBuilder		= new StringBuilder();
		private BankAccount	m_bankAccount;

		public event Action<StoreElementUIView> OnInfoButtonClicked;

		public IAPData GetIapData()
		{
			return m_iapData;
		}

		private void Awake()
		{
			// If the language service supplies a Cyrillic font it replaces the font on all five
			// text fields; otherwise the prefab's fonts stay.
			var font = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

			if (font != null)
			{
				m_textItemName.font				= font;
				m_textPremiumCost.font			= font;
				m_textRWCCost.font				= font;
				m_textContentAmount.font		= font;
				m_textPackContents.font			= font;
			}
		}

		public void Initialise(StoreUIController storeController, LocalisationService localisationService)
		{
			m_storeController		= storeController;
			m_localisationService	= localisationService;
			m_iapService			= GlobalDirector.Service<IAPService>();
			m_analyticsService		= GlobalDirector.Service<AnalyticsService>();
			// Cached account used for the maximum energy shown in the contents panel.
			m_bankAccount = GlobalDirector.Service<BankService>().GetAccount("DefaultPlayerBank");
		}

		private bool HasSpareEnergySlots(IAPData iapData)
		{
			var bankService = GlobalDirector.Service<BankService>();
			var amount = iapData.m_contents[IAPType.Energy]; //how much of an increase the IAP represents
			// Spare capacity is maximum minus current balance: with maximum 5 and balance 3, spare
			// is 2, so a 2-energy item is allowed and a 3-energy item is not.
			var spareCapacity = bankService.GetAccount("DefaultPlayerBank").GetMaximumBalance("Energy") - bankService.GetBalance("Energy", "DefaultPlayerBank");

			return amount <= spareCapacity;
		}

		public void Refresh(IAPData iapData, bool available)
		{			
			m_iapData = iapData;

			// The caller's availability flag can only be turned off here, never on.
			if (iapData.m_iapType == IAPType.Energy && !HasSpareEnergySlots(iapData))
			{
				available = false;
			}

			// Infinite-energy items are shown as unavailable while infinite energy is already
			// active.
			if(iapData.m_iapType == IAPType.InfiniteEnergy)
			{
				var mInfiniteEnergyService = GlobalDirector.Service<EnergyService>() as GothEnergyService;
				if(mInfiniteEnergyService.IsInfinite())
				{
					available = false;
				}
			}

			m_objectBuyButton.SetActive				(available);
			m_objectUnavailableButton.SetActive		(!available);

			var itemText = "";
			// Character titles come from the "Game" text table, every other type from "Store".
			if(iapData.m_iapType == IAPType.IAPCharacter)
			{
				itemText = m_localisationService.GetLocalisedText("Game", iapData.m_titleID);

			}else{
				itemText = m_localisationService.GetLocalisedText("Store", iapData.m_titleID);
			}

			m_textItemName.text						= itemText;
			RefreshLargeIcon(iapData.m_iconPrefabName);

			// A premium cost of -1 marks a real-money item, priced by the IAP service from its id;
			// any other value is shown as premium currency.
			if (iapData.m_premiumCost == -1)
			{
				m_textRWCCost.text					= m_iapService.GetFormattedCost(iapData.m_id);
				m_objectPremiumCost.SetActive		(false);
				m_objectRWCCost.SetActive			(true);
			}
			else
			{
				m_textPremiumCost.text				= TextUtils.GetFormattedCurrencyString(iapData.m_premiumCost);
				m_objectPremiumCost.SetActive		(true);
				m_objectRWCCost.SetActive			(false);
			}

			RefreshContentsPanel(iapData);
			RefreshRosette(iapData);

			var isPack						= (iapData.m_iapType == IAPType.Pack);

			m_objectInfoButton.SetActive			(iapData.m_hasInfoButton);
			// The pack contents text starts hidden on every refresh.
			m_textPackContents.gameObject.SetActive	(false);

			m_showingInfo							= false;
			m_objectLargeIcon.SetActive				(true);

			// Builds one line per content entry, amount then a sprite or the type name; infinite
			// energy amounts are formatted as a duration.
			if (isPack)
			{
				// Clears the reused builder so the previous item's text is not carried over.
				m_stringBuilder.Length = 0;
				var contentsCount = m_iapData.m_contents.Count;
				var count = 0;

				foreach (var pair in m_iapData.m_contents)
				{	
					if(pair.Key == IAPType.InfiniteEnergy)
					{
						var duration = TimeUtils.GetFormattedTimeTrimmed( pair.Value, 0 );
						m_stringBuilder.Append( duration );
					}
					else
					{
						m_stringBuilder.Append( pair.Value.ToString() ); // value
					}
					

					if ( IAPData.k_iapTypeSprites.ContainsKey( pair.Key ) )
					{
						m_stringBuilder.Append( " " );
						TextUtils.AppendSprite( m_stringBuilder, "UI", IAPData.k_iapTypeSprites[pair.Key] );
					}
					else
					{
						m_stringBuilder.Append( pair.Key.ToString() );
					}

					// Newlines go only between entries: three entries give two newlines and no
					// trailing one.
					if( ++count < contentsCount )
					{
						m_stringBuilder.Append( "\n" );
					}
				}

				m_textPackContents.text = m_stringBuilder.ToString();
			}
		}

		public void TriggerClicked()
		{
			// Repeats the capacity check from Refresh because energy may have been gained after
			// the tile was drawn.
			if (m_iapData.m_iapType == IAPType.Energy && !HasSpareEnergySlots(m_iapData))
			{
				return;
			}

			// Analytics is logged before the purchase hand-off, so the click is recorded whatever
			// the purchase outcome.
			m_analyticsService.LogParameter("buttonID", m_iapData.m_buttonId);

			var contentsString = AnalyticsUtils.ConstructIAPContentsString(m_iapData.m_contents);

			m_analyticsService.LogParameter("buttonValue", contentsString);
			m_analyticsService.LogEvent("shopClicks");

			m_storeController.TriggerPurchaseIAP(m_iapData);
		}

		public void ToggleInfo()
		{
			// Passes this tile so the listener knows which item's info was requested.
			OnInfoButtonClicked.SafeInvoke(this);
		}

		private void RefreshLargeIcon( string targetPrefabName )
		{
			// string.Equals also handles a null current path, so the first call with any non-null
			// name loads an icon; a matching name keeps the existing instance.
			if( !string.Equals( m_prefabPathCurrentLargeIcon, targetPrefabName ) )
			{
				if( m_objectLargeIcon != null )
				{
					// DestroyImmediate removes the old icon at once, so the container never holds
					// both icons at the same time.
					DestroyImmediate( m_objectLargeIcon );
				}

				m_prefabPathCurrentLargeIcon	= targetPrefabName;

				var prefabPath					= k_prefabDirectoryIAPIcons + targetPrefabName;
				m_objectLargeIcon				= ResourceUtils.LoadAndInstantiateGameObject( prefabPath, m_containerLargeIcon );
			}
		}

		private bool IsEnergyAvaliable()
		{
			bool success = m_bankAccount.GetCurrencyItem("Energy",out energyItem);
			if(!success)
			{
				Debug.LogError("Failed to get energy currency item");
			}
			else
			{
				if(energyItem.m_value!=0)
				{
					return true;
				}
			}
			return false;
		}

		private void RefreshContentsPanel( IAPData iapData )
		{
			// Packs, no-ads and character items hide the contents panel; other types show it with
			// at most one icon chosen below, and a type with no case leaves all icons hidden and
			// the amount text unchanged.
			if (iapData.m_iapType == IAPType.Pack || 
				iapData.m_iapType == IAPType.NoAds || 
				iapData.m_iapType == IAPType.IAPCharacter )
			{
				m_objectContentsPanel.SetActive(false);
			}
			else
			{
				m_objectContentsPanel.SetActive(true);
				m_objectContentIconEnergy.SetActive(false);
				m_objectContentIconGrind.SetActive(false);
				m_objectContentIconPremium.SetActive(false);

				switch (iapData.m_iapType)
				{
					case IAPType.InfiniteEnergy:

						var length = TimeUtils.GetFormattedTimeTrimmed( iapData.m_contents[IAPType.InfiniteEnergy], 0 );
						// Shows the infinity sign followed by the trimmed duration.
						var text = string.Format("{0} {1}", '\u221E', length);

						m_textContentAmount.text = text;
						m_objectContentIconEnergy.SetActive(true);

						break;

					case IAPType.Energy:

						// Energy items show the account's maximum energy, not the amount in the
						// item's contents.
						m_textContentAmount.text = m_bankAccount.GetMaximumBalance("Energy").ToString();
						m_objectContentIconEnergy.SetActive(true);

						break;

					case IAPType.Grind:

						m_textContentAmount.text = TextUtils.GetFormattedCurrencyString(iapData.m_contents[IAPType.Grind]);
						m_objectContentIconGrind.SetActive(true);

						break;

					case IAPType.Premium:

						m_textContentAmount.text = TextUtils.GetFormattedCurrencyString(iapData.m_contents[IAPType.Premium]);
						m_objectContentIconPremium.SetActive(true);

						break;
				}
			}
		}

		public void RefreshRosette( IAPData iapData )
		{
			// Unlike the large icon, the rosette is destroyed and re-instantiated on every refresh
			// that has a rosette type.
			if (iapData.m_rosetteType != IAPData.RosetteType.None)
			{
				if (m_objectRosette != null)
				{
					// Destroy is deferred to the end of the frame, so the old badge stays visible
					// until then.
					Destroy(m_objectRosette);
				}
					
				if (iapData.m_rosetteType != IAPData.RosetteType.None)
				{
					if( !k_rosetteDict.ContainsKey( iapData.m_rosetteType ) )
					{
						Debug.LogErrorFormat( "No rosette visuals for rosette type: {0}", iapData.m_rosetteType );
					}
					else
					{
						m_objectRosette = ResourceUtils.LoadAndInstantiateGameObject(k_rosetteDict[iapData.m_rosetteType], m_containerRosettes);	
					}
				}
			}
			else
			{
				// Items without a rosette remove any badge left from a previously shown item.
				Destroy(m_objectRosette);
			}
		}
	}
}
