/*
 * Builds and drives the character-selection panel on top of the level-select scene. Initialise
 * must run first: it caches the services and creates one CharacterUIView per PlayerType other than
 * None and All, stored in m_characterUIs. A character counts as owned when the bank account holds
 * at least one unit of a currency named after its PlayerType. Refresh parents each character's 3D
 * model from the LevelSelectController into its UI element, and ResetCharacters puts the models
 * back into the world. Selecting a character either picks an owned one, plays a rewarded ad for a
 * single free run, or opens a purchase dialog whose confirm handler spends Premium currency and
 * deposits the character.
 */
using CoreFramework;
using Goth.Json;
using Goth.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Goth
{
	public sealed class CharacterSelectUIView : MonoBehaviour
	{
		/// <summary>
		/// Resources path of the element prefab that Initialise instantiates under
		/// m_characterContainer, once per character; the prefab must carry a CharacterUIView
		/// component.
		/// </summary>
		public const string k_prefabPathCharacterElementUI = "Prefabs/UI/LevelSelect/CharacterUIElement";

		/// <summary>
		/// Sorting order used while a model is shown on the UI sorting layer inside an element;
		/// ResetCharacters restores k_defaultCharacterSortingOrder on the Player layer.
		/// </summary>
		private const int k_targetCharacterSortingOrder = 101;
		private const int k_defaultCharacterSortingOrder = 1;

		/// <summary>
		/// Local scale given to a model once it is parented into a UI element; ResetCharacters sets
		/// it back to Vector3.one.
		/// </summary>
		private readonly Vector3 k_targetCharacterScale = new Vector3 (100, 100, 1);

		#region Cached References

		[SerializeField]
		private Canvas m_canvas;
		[SerializeField]
		private Transform m_characterContainer;
		[SerializeField]
		private ScrollRect m_scrollRect;

		/// <summary>
		/// Services and views below are assigned only in Initialise, so no other member can run
		/// before it.
		/// </summary>
		private LevelSelectController m_levelSelectController;
		private LocalisationService m_localisationService;
		private ProgressionService m_progressionService;
		private LevelSelectUIView m_levelSelectUIView;

		private BankAccount m_account;
		private IAPService m_iapService;
		private GothDialogService m_dialogService;
		private GothAudioService m_audioService;
		private AnalyticsService m_analyticsService;
		private AdsService m_adsService;

		/// <summary>
		/// One element per selectable PlayerType, filled in Initialise; Refresh and ResetCharacters
		/// move only the models whose type is a key here.
		/// </summary>
		private Dictionary<PlayerType, CharacterUIView> m_characterUIs;

		/// <summary>
		/// m_purchaseCost and m_targetPlayerType are set by TriggerCharacterSelected on the buy
		/// path and read later by OnCharacterPurchaseConfirmed, so a second selection before
		/// confirming replaces both.
		/// </summary>
		private int m_purchaseCost;
		private PlayerType m_targetPlayerType;
		#endregion


		private void Awake () { }
		#region Initialisation

		public void Initialise ( LevelSelectController levelSelectController, LevelSelectUIView levelSelectUIView, Camera camera )
		{
			m_levelSelectController = levelSelectController;

			m_localisationService = CoreFramework.GlobalDirector.Service<LocalisationService> ();
			m_progressionService = CoreFramework.GlobalDirector.Service<ProgressionService> ();

			m_levelSelectUIView = levelSelectUIView;
			m_canvas.worldCamera = camera;

			m_account = CoreFramework.GlobalDirector.Service<CoreFramework.BankService> ().GetAccount ( "DefaultPlayerBank" );
			m_iapService = CoreFramework.GlobalDirector.Service<IAPService> ();
			// The `as` casts give null when the registered service is not the Goth subclass.
			m_dialogService = CoreFramework.GlobalDirector.Service<CoreFramework.DialogService> () as GothDialogService;
			m_audioService = CoreFramework.GlobalDirector.Service<CoreFramework.AudioService> () as GothAudioService;
			m_analyticsService = GlobalDirector.Service<AnalyticsService> ();
			m_adsService = GlobalDirector.Service<AdsService> ();

			m_characterUIs = new Dictionary<PlayerType, CharacterUIView> ();

			// Elements are created in Enum.GetValues order, which is ascending by underlying
			// value; FocusRequiredCharacter finds a neighbour by adding or subtracting one from
			// the enum value, which matches sibling order only while the children follow this same
			// order.
			foreach ( PlayerType playerType in Enum.GetValues ( typeof ( PlayerType ) ) )
			{
				if ( playerType != PlayerType.None && playerType != PlayerType.All )
				{
					// instantiate a character ui object and grab it's container
					GameObject characterUIObject = CoreFramework.ResourceUtils.LoadAndInstantiateGameObject ( k_prefabPathCharacterElementUI, m_characterContainer );
					CharacterUIView characterUIView = characterUIObject.GetComponentOrAssert<CharacterUIView> ();

					// If the name key is missing, the error is logged and the element is still
					// created with an empty title.
					string characterName = string.Empty;
					if ( !GothIdentifiers.k_characterNames.ContainsKey ( playerType ) )
					{
						Debug.LogErrorFormat ( "Failed to find key for character type: {0}", playerType );
					}
					else
					{
						characterName = m_localisationService.GetLocalisedText ( "Game", GothIdentifiers.k_characterNames [ playerType ] );
					}

					// The cost and free-run flag passed here decide the element's initial locked
					// or unlocked look.
					characterUIView.Initialise ( this, playerType, characterName, GetCharacterCost ( playerType ), CanUseFreeRun ( playerType ) );
					m_characterUIs.Add ( playerType, characterUIView );
				}
			}
		}

		/// <summary>
		/// True only when an ad is ready, the character is not owned, and no free run has been used
		/// for it in the target zone. Example: ads ready, Hank not owned, no free run used in the
		/// current zone, so the result is true and the element shows its free-run banner.
		/// </summary>
		private bool CanUseFreeRun ( PlayerType playerType )
		{
			if ( !m_adsService.AreAdsReady () ) return false;
			return !m_account.CanAfford ( playerType.ToString (), 1 ) && !m_progressionService.HasCharacterUsedFreeRun ( m_levelSelectController.GetTargetZone (), playerType );
		}

		/// <summary>
		/// Owned characters are unlocked; an unowned one also counts as unlocked while a free run
		/// is available for it, which is the CanUseFreeRun condition.
		/// </summary>
		private bool IsCharacterUnlocked ( PlayerType playerType )
		{
			if ( m_account.CanAfford ( playerType.ToString (), 1 ) ) return true;
			return m_adsService.AreAdsReady () && !m_progressionService.HasCharacterUsedFreeRun ( m_levelSelectController.GetTargetZone (), playerType );
		}

		/// <summary>
		/// Example: Pedro is not owned and no ad is ready, so the cost comes from the IAP service;
		/// once an ad is ready and no free run has been used, the cost drops to 0 and the element
		/// shows Select instead of Buy.
		/// </summary>
		private int GetCharacterCost ( PlayerType playerType )
		{
			if ( playerType == PlayerType.None || playerType == PlayerType.All )
				return 0;

			return IsCharacterUnlocked ( playerType ) ? 0 : m_iapService.GetCharacterCost ( playerType );
		}

		#endregion

		#region State

		/// <summary>
		/// Re-evaluates every element and moves each model into its element. With a focus type,
		/// every other element is darkened and the scroll content is snapped toward that type; All
		/// is treated as no focus.
		/// </summary>
		public void Refresh ( PlayerType characterTypeToFocus = PlayerType.None )
		{
			if ( characterTypeToFocus == PlayerType.All )
				characterTypeToFocus = PlayerType.None;

			foreach ( PlayerType playerType in m_characterUIs.Keys )
			{
				m_characterUIs [ playerType ].Refresh ( GetCharacterCost ( playerType ), CanUseFreeRun ( playerType ) );
				// Each element is undarkened first, so with no focus type every element ends up
				// undarkened.
				m_characterUIs [ playerType ].DarkenState ( false );

				if ( characterTypeToFocus != PlayerType.None )
				{
					m_characterUIs [ playerType ].DarkenState ( characterTypeToFocus != playerType );
					// This runs on every pass of the loop with the same target.
					FocusRequiredCharacter ( characterTypeToFocus );
				}

				// A type with no model logs an error, and its element is left without a model.
				if ( !m_levelSelectController.LSCharacterControllers.ContainsKey ( playerType ) )
				{
					Debug.LogErrorFormat ( "No level select character model found for character type: {0}", playerType );
				}
				else
				{
					LevelSelectCharacterView characterView = m_levelSelectController.LSCharacterControllers [ playerType ].View;
					// reset and activate the character model
					characterView.Reset ();
					characterView.gameObject.SetActive ( true );

					// set parent and size
					characterView.transform.SetParent ( m_characterUIs [ playerType ].CharacterContainer );
					// Moving the model's renderer to the UI layer at order 101 lets it draw over
					// the canvas content on that layer.
					characterView.MeshRenderer.sortingLayerName = SortingLayerName.UI.ToString ();
					characterView.MeshRenderer.sortingOrder = k_targetCharacterSortingOrder;
					characterView.transform.localScale = k_targetCharacterScale;
					characterView.transform.localPosition = Vector3.zero;
					// run idle animation
					characterView.TriggerIdle ();
				}
			}
		}

		#endregion

		#region UI

		/// <summary>
		/// Scrolls so that the chosen element and a neighbour are visible. If the element is the
		/// first child, the next enum value is targeted; if it is the last, the previous one.
		/// Example: with Mavis as sibling 0, the snap is computed for Mavis + 1. The container's
		/// localPosition is set directly instead of through the ScrollRect's normalized position.
		/// </summary>
		private void FocusRequiredCharacter ( PlayerType characterType )
		{
			RectTransform rt = m_characterUIs [ characterType ].GetComponent<RectTransform> ();

			// adjust the target we want to focus if it is at the end of the list, and we need to see the one next to it...
			if ( rt.GetSiblingIndex () == 0 )
			{
				// The shifted value must be a key of m_characterUIs, because the dictionary
				// indexer below throws otherwise.
				characterType = characterType + 1;
			}
			// ...or vice versa
			else if ( rt.GetSiblingIndex () >= m_characterContainer.childCount - 1 )
			{
				characterType = characterType - 1;
			}

			// get a ref to the rt we want to focus
			RectTransform targetRT = m_characterUIs [ characterType ].GetComponent<RectTransform> ();

			// The snap is the negated sum of the viewport and child local positions, after a
			// forced canvas update. Example: viewport (0,0) and child (600,0) give (-600,0).
			Vector2 snapPos = m_scrollRect.GetSnapToPositionToBringChildIntoView ( targetRT );
			m_characterContainer.transform.localPosition = snapPos;
		}

		#endregion

		#region Controls

		/// <summary>
		/// Logs a close-button uiInteraction event, then returns the models to the world before the
		/// level-select view takes back control.
		/// </summary>
		public void TriggerBack ()
		{
			m_analyticsService.LogParameter ( "missionID", "NA" );
			m_analyticsService.LogParameter ( "missionName", "hotelOverview" );
			m_analyticsService.LogParameter ( "missionType", "regular" );
			m_analyticsService.LogParameter ( "UIAction", "click" );

			string uiName = "close";
			m_analyticsService.LogParameter ( "UIName", uiName );
			string uiLocation = string.Format ( "{0}_{1}", "characterSelect", uiName );
			m_analyticsService.LogParameter ( "UILocation", uiLocation );

			m_analyticsService.LogParameter ( "UIType", "closeButton" );
			m_analyticsService.LogEvent ( "uiInteraction" );

			ResetCharacters ();
			m_levelSelectUIView.TriggerBack ();
		}

		/// <summary>
		/// Logs the click, then plays a rewarded ad. Only a successful ad leads on to the free run;
		/// a failed or skipped ad changes nothing.
		/// </summary>
		public void TriggerFreeRun ( PlayerType playerType )
		{
			m_analyticsService.LogParameter ( "missionID", "NA" );
			m_analyticsService.LogParameter ( "missionName", "hotelOverview" );
			m_analyticsService.LogParameter ( "missionType", "regular" );
			m_analyticsService.LogParameter ( "UIAction", "click" );

			string uiName = "rvWatched1FreeRun";
			m_analyticsService.LogParameter ( "UIName", uiName );
			string uiLocation = string.Format ( "{0}_{1}", "characterSelect", playerType.ToString () );
			m_analyticsService.LogParameter ( "UILocation", uiLocation );

			m_analyticsService.LogParameter ( "UIType", "button" );
			m_analyticsService.LogEvent ( "uiInteraction" );

			// These two parameters are logged after the uiInteraction event and before the ad is
			// shown; no LogEvent follows them in this method.
			m_analyticsService.LogParameter ( "rvOrigin", "hotelScene" );
			m_analyticsService.LogParameter ( "rvType", "rvCharacterRun" );

			m_adsService.ShowRewardedAd ( AdsService.AdType.FreeRun,
				( bool isSuccess ) =>
				{
					if ( isSuccess )
					{
						// The zone is read when the ad finishes, not when the button was pressed.
						StartCoroutine ( HandleRvForFreeRun ( m_levelSelectController.GetTargetZone (), playerType ) );
					}
					return;
				} );
		}

		/// <summary>
		/// The choice is saved for a single run in the given zone, the panel is closed, and the
		/// controller is notified last, after the selection is stored.
		/// </summary>
		private IEnumerator HandleRvForFreeRun ( int zoneNumber, PlayerType playerType )
		{
			// we have ads before the free runs, we need to wait until the end of the current frame to avoid breaking UI
			yield return new WaitForEndOfFrame ();

			m_progressionService.SetSelectedPlayerTypeForSingleRun ( zoneNumber, playerType );
			ResetCharacters ();
			m_levelSelectUIView.TriggerBack ();

			m_levelSelectController.OnSingleRunCharacterSelected ();
		}

		/// <summary>
		/// An owned character becomes the selected player type and the panel closes. Otherwise the
		/// cost and type are remembered and a Premium purchase dialog is pushed, with this view's
		/// handlers attached.
		/// </summary>
		public void TriggerCharacterSelected ( PlayerType playerType )
		{
			m_analyticsService.LogParameter ( "missionID", "NA" );
			m_analyticsService.LogParameter ( "missionName", "hotelOverview" );
			m_analyticsService.LogParameter ( "missionType", "regular" );
			m_analyticsService.LogParameter ( "UIAction", "click" );

			string uiName = playerType.ToString ();
			m_analyticsService.LogParameter ( "UIName", uiName );
			string uiLocation = string.Format ( "{0}_{1}", "characterSelect", uiName );
			m_analyticsService.LogParameter ( "UILocation", uiLocation );

			m_analyticsService.LogParameter ( "UIType", "item" );
			m_analyticsService.LogEvent ( "uiInteraction" );

			// Ownership is one unit of the currency named after the type, for example "Hank".
			bool canAfford = m_account.CanAfford ( playerType.ToString (), 1 );
			if ( canAfford )
			{
				m_progressionService.SetSelectedPlayerType ( playerType );
				ResetCharacters ();
				m_levelSelectUIView.TriggerBack ();
			}
			else
			{
				m_purchaseCost = m_iapService.GetCharacterCost ( playerType );
				m_targetPlayerType = playerType;
				PurchaseConfirmationDialog dialog = m_dialogService.PushPurchaseConfirmationDialog ( IAPData.PlayerTypeToIAP ( playerType ), IAPType.Premium, m_purchaseCost );
				dialog.OnPurchaseConfirmed += OnCharacterPurchaseConfirmed;
				dialog.OnPurchaseCancelled += OnCharacterPurchaseCancelled;
			}
		}

		/// <summary>
		/// Called by CharacterUIView to hide or show a model while its bio is open.
		/// </summary>
		public void SetCharacterActive ( PlayerType playerType, bool state )
		{
			if ( !m_levelSelectController.LSCharacterControllers.ContainsKey ( playerType ) )
			{
				Debug.LogErrorFormat ( "No level select character model found for character type: {0}", playerType );
			}
			else
			{
				LevelSelectCharacterView characterView = m_levelSelectController.LSCharacterControllers [ playerType ].View;
				characterView.gameObject.SetActive ( state );
			}
		}

		/// <summary>
		/// Undoes what Refresh did to each model: unparents it, restores its scale, position and
		/// Player sorting layer, then deactivates it.
		/// </summary>
		private void ResetCharacters ()
		{
			foreach ( PlayerType playerType in m_characterUIs.Keys )
			{
				if ( !m_levelSelectController.LSCharacterControllers.ContainsKey ( playerType ) )
				{
					Debug.LogErrorFormat ( "No level select character model found for character type: {0}", playerType );
				}
				else
				{
					LevelSelectCharacterController controller = m_levelSelectController.LSCharacterControllers [ playerType ];
					LevelSelectCharacterView characterView = controller.View;

					// reset character parentage, scale and position
					characterView.transform.parent = null;
					characterView.transform.localScale = Vector3.one;
					characterView.transform.localPosition = controller.DefaultPosition;

					// hide it (again)
					characterView.MeshRenderer.sortingLayerName = SortingLayerName.Player.ToString ();
					characterView.MeshRenderer.sortingOrder = k_defaultCharacterSortingOrder;
					characterView.gameObject.SetActive ( false );
				}
			}
		}

		/// <summary>
		/// On success, the handlers are detached, Premium is withdrawn, one unit of the character
		/// currency is deposited, and the dialog is dismissed. The deposit makes
		/// IsCharacterUnlocked true, so the Refresh that follows shows a cost of 0 and focuses the
		/// new character. Example: 500 Premium and a cost of 300 leave 200 and one unit of "Hank".
		/// Without enough Premium, the dialog closes and the Premium store opens.
		/// </summary>
		private void OnCharacterPurchaseConfirmed ( PurchaseConfirmationDialog dialog )
		{
			if ( m_account.CanAfford ( "Premium", m_purchaseCost ) )
			{
				dialog.OnPurchaseConfirmed -= OnCharacterPurchaseConfirmed;
				dialog.OnPurchaseCancelled -= OnCharacterPurchaseCancelled;

				m_account.Withdraw ( "Premium", m_purchaseCost );
				m_audioService.Play2DSound ( "PremiumCurrency" );
				m_account.Deposit ( m_targetPlayerType.ToString (), 1 );
				dialog.TriggerDismiss ();

				// refresh the state of the whole menu, and pan/focus on the selected character
				Refresh ( m_targetPlayerType );

				// The transaction records the Premium spent as data and the character gained as an
				// item, under the "use" type.
				Dictionary<string, object> transactionContext = new Dictionary<string, object> ();
				Dictionary<string, object> transactionData = new Dictionary<string, object> ()
				{
					{ "virtualCurrencies", new List<object> () {
						AnalyticsUtils.CreateVirtualCurrencyItem ( "hardcurrency", "PREMIUM", m_purchaseCost)
					} }
				};
				transactionContext.Add ( "items",
					new List<object> () {
						AnalyticsUtils.CreateTransactionItem ( m_targetPlayerType.ToString (), "character", 1 )
					} );
				m_analyticsService.LogTransaction ( "use", transactionContext, transactionData, null, "TRADE" );
			}
			else
			{
				dialog.TriggerDismiss ();
				m_analyticsService.LogParameter ( "buttonSource", "outOfGems" );
				m_iapService.ShowStore ( IAPType.Premium );
			}
		}

		/// <summary>
		/// Detaching both handlers before dismissing stops a reused dialog from calling back into
		/// this view.
		/// </summary>
		private void OnCharacterPurchaseCancelled ( PurchaseConfirmationDialog dialog )
		{
			dialog.OnPurchaseConfirmed -= OnCharacterPurchaseConfirmed;
			dialog.OnPurchaseCancelled -= OnCharacterPurchaseCancelled;
			dialog.TriggerDismiss ();
		}




		#endregion
	}
}
