/*
 * Shows one character card in the selection list and sends its button presses back to
 * CharacterSelectUIView. Awake picks fonts and the sorting layer; Initialise stores the owner and
 * type, fills in the title, bio and starting health, adds the stat icon, then calls Refresh.
 * Refresh decides locked or unlocked only from whether the cost is 0, and DarkenState hides the
 * buttons and blocks the triggers while the card is dimmed around a focused character. The info
 * dialog and the inline bio toggle are the other two ways a player can view a character's details.
 */
using CoreFramework;
using CoreFramework.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Goth
{
	public sealed class CharacterUIView : MonoBehaviour
	{
		/// <summary>
		/// Stat icon prefab paths for the four listed types; any other type logs an error and gets
		/// no icon.
		/// </summary>
		private readonly Dictionary<PlayerType, string> k_characterStatIconPaths =
			new Dictionary<PlayerType, string> ()
			{
				{ PlayerType.Mavis, @"Prefabs/UI/LevelSelect/CharacterStatIcons/IconStatMavis" },
				{ PlayerType.Hank, @"Prefabs/UI/LevelSelect/CharacterStatIcons/IconStatHank" },
				{ PlayerType.Pedro, @"Prefabs/UI/LevelSelect/CharacterStatIcons/IconStatPedro" },
				{ PlayerType.Wendy, @"Prefabs/UI/LevelSelect/CharacterStatIcons/IconStatWendy" }
			};
		/// <summary>
		/// Localisation keys for bios, looked up in the "Dialog" table; a type without a key keeps
		/// the prefab's bio text.
		/// </summary>
		private readonly Dictionary<PlayerType, string> k_characterBioKeys =
			new Dictionary<PlayerType, string> ()
			{
				{ PlayerType.Mavis, @"CharacterBioMavis" },
				{ PlayerType.Hank, @"CharacterBioHank" },
				{ PlayerType.Pedro, @"CharacterBioPedro" },
				{ PlayerType.Wendy, @"CharacterBioWendy" }
			};

		#region Text

		[SerializeField]
		private TextMeshProUGUI m_textTitle;

		[SerializeField]
		private RectTransform m_containerStatIcon;
		[SerializeField]
		private TextMeshProUGUI m_textNumHealth;

		[SerializeField]
		private TextMeshProUGUI m_textCost;

		#endregion

		#region UI Objects

		[SerializeField]
		private GameObject m_objectButtonSelect;
		[SerializeField]
		private GameObject m_objectButtonBuy;
		[SerializeField]
		private GameObject m_objectButtonInfo;

		[SerializeField]
		private GameObject m_objectPanelUnlocked;
		[SerializeField]
		private GameObject m_objectPanelLocked;

		[SerializeField]
		private GameObject m_objectBioContainer;
		[SerializeField]
		private TextMeshProUGUI m_textBioBody;

		#endregion

		#region Character

		[SerializeField]
		private Transform m_containerCharacter;
		[SerializeField]
		private GameObject m_objectCharacterShadow;
		[SerializeField]
		private GameObject m_objectLockedChains;
		[SerializeField]
		private Canvas m_canvasLockedObjects;

		#endregion

		#region FreeRun

		[SerializeField]
		private GameObject m_FreeRunBanner;

		#endregion

		#region Darken

		[SerializeField]
		private GameObject m_objectTitleDarken;

		[SerializeField]
		private GameObject m_objectPanelDarken;

		[SerializeField]
		private GameObject m_objectFreeRunDarken;

		#endregion

		private GothAudioService m_audioService;
		private CharacterSelectUIView m_characterSelectView;
		private CharacterInfoDialog m_characterInfoDialog;
		/// <summary>
		/// Turned on by TriggerToggleInfo and cleared by Refresh, which also hides the bio.
		/// </summary>
		private bool m_showingBio;

		#region Data

		private PlayerType m_playerType;
		/// <summary>
		/// Set only by Refresh, from cost == 0; DarkenState and TriggerToggleInfo use it to bring
		/// back the right buttons and chains.
		/// </summary>
		private bool m_unlocked;
		/// <summary>
		/// While true, the button triggers do nothing.
		/// </summary>
		private bool m_darkened;
		private bool m_canUseFreeRun;

		/// <summary>
		/// CharacterSelectUIView parents the 3D model under this transform.
		/// </summary>
		public Transform CharacterContainer => m_containerCharacter;

		#endregion

		private GothDialogService m_dialogService;

		/// <summary>
		/// When the language service returns a Cyrillic font, it replaces the font on all four text
		/// fields; when it returns null, the prefab fonts stay.
		/// </summary>
		private void Awake ()
		{
			m_canvasLockedObjects.sortingLayerName = SortingLayerName.UI.ToString ();
			m_dialogService = CoreFramework.GlobalDirector.Service<DialogService> () as GothDialogService;

			TMP_FontAsset cyrillicFont = GlobalDirector.Service<CoreFramework.LanguageService> ().GetCyrillicFont ();
			if ( cyrillicFont != null )
			{
				m_textTitle.font = cyrillicFont;
				m_textNumHealth.font = cyrillicFont;
				m_textCost.font = cyrillicFont;
				m_textBioBody.font = cyrillicFont;
			}
		}

		/// <summary>
		/// Initialise takes the cost and free-run flag worked out by the owner.
		/// </summary>
		public void Initialise ( CharacterSelectUIView characterSelectView, PlayerType playerType, string characterName, int cost, bool canUseFreeRun )
		{
			m_audioService = CoreFramework.GlobalDirector.Service<CoreFramework.AudioService> () as GothAudioService;

			m_characterSelectView = characterSelectView;
			m_playerType = playerType;

			m_textTitle.text = characterName;
			m_canUseFreeRun = canUseFreeRun;

			// get the bio text
			LocalisationService localisationService = GlobalDirector.Service<LocalisationService> ();
			if ( !k_characterBioKeys.ContainsKey ( playerType ) )
			{
				Debug.LogErrorFormat ( "No character bio key found for character type: {0}", playerType );
			}
			else
			{
				m_textBioBody.text = localisationService.GetLocalisedText ( "Dialog", k_characterBioKeys [ playerType ] );
			}

			MetadataLoader<PlayerCharacterData> characterDataLoader = GlobalDirector.Service<MetadataService> ().GetLoader<PlayerCharacterData> ();
			// Character metadata is looked up by the type's name, and its start health is shown
			// without a null check.
			PlayerCharacterData characterData = characterDataLoader.GetItem ( playerType.ToString () );
			m_textNumHealth.text = characterData.m_startHealth.ToString ();

			m_objectCharacterShadow.SetActive ( true );
			m_objectBioContainer.SetActive ( false );

			if ( !k_characterStatIconPaths.ContainsKey ( playerType ) )
			{
				Debug.LogErrorFormat ( "Failed to find character stat icon for character: {0}", characterName );
			}
			else
			{
				// The icon is added under the stat container once per call.
				GameObject characterStatIcon = ResourceUtils.LoadAndInstantiateGameObject ( k_characterStatIconPaths [ playerType ], m_containerStatIcon );
			}


			// refresh the state of the character (buy/select buttons, rv stuff etc)
			Refresh ( cost, canUseFreeRun );
		}

		/// <summary>
		/// Forwards the dialog's select to TriggerSelect, which still honours the free-run and
		/// darkened checks, then detaches both handlers.
		/// </summary>
		private void M_CharacterInfoDialog_OnTriggerSelect ( CharacterInfoDialog dialog )
		{
			this.TriggerSelect ();
			m_characterInfoDialog.OnTriggerSelect -= this.M_CharacterInfoDialog_OnTriggerSelect;
			m_characterInfoDialog.OnTriggerClose -= this.M_CharacterInfoDialog_OnTriggerClose;
		}

		private void M_CharacterInfoDialog_OnTriggerClose ( CharacterInfoDialog dialog )
		{
			m_characterInfoDialog.OnTriggerSelect -= this.M_CharacterInfoDialog_OnTriggerSelect;
			m_characterInfoDialog.OnTriggerClose -= this.M_CharacterInfoDialog_OnTriggerClose;
		}

		/// <summary>
		/// Refresh resets the card's state. Example: cost 0 shows Select and the unlocked panel
		/// with no chains; cost 250 shows Buy, the locked panel and chains, and the text "250". It
		/// also closes the bio and shows the shadow, but does not reactivate the model; the owner
		/// does that.
		/// </summary>
		public void Refresh ( int cost, bool canUseFreeRun )
		{
			m_showingBio = false;
			m_objectBioContainer.SetActive ( false );
			m_objectCharacterShadow.SetActive ( true );

			m_unlocked = cost == 0;
			m_textCost.text = cost.ToString ();

			m_objectButtonSelect.SetActive ( m_unlocked );
			m_objectButtonBuy.SetActive ( !m_unlocked );

			m_objectPanelUnlocked.SetActive ( m_unlocked );
			m_objectPanelLocked.SetActive ( !m_unlocked );
			m_objectLockedChains.SetActive ( !m_unlocked );

			// The free-run banner is set apart from the lock state, though a free-run character
			// always arrives with a cost of 0.
			m_FreeRunBanner.SetActive ( canUseFreeRun );
			m_canUseFreeRun = canUseFreeRun;
		}

		#region Buttons

		public void TriggerFreeRun ()
		{
			if ( !m_darkened )
			{
				m_characterSelectView.TriggerFreeRun ( m_playerType );
			}
		}

		/// <summary>
		/// An available free run takes priority: because such a character has cost 0, its Select
		/// button starts the ad flow instead of selecting it.
		/// </summary>
		public void TriggerSelect ()
		{
			// if we have a freerun available, override the select button with the use a freerun controls
			if ( m_canUseFreeRun )
			{
				if ( !m_darkened )
				{
					m_characterSelectView.TriggerFreeRun ( m_playerType );
				}
			}
			else
			{
				if ( !m_darkened )
				{
					m_characterSelectView.TriggerCharacterSelected ( m_playerType );
				}
			}
		}

		/// <summary>
		/// Only the four listed types push a dialog; the skill and bio keys are picked per type.
		/// </summary>
		public void TriggerInfo ()
		{
			switch ( m_playerType )
			{
				case PlayerType.Hank:
					m_characterInfoDialog = m_dialogService.PushCharacterInfoDialog (
						m_playerType.ToString (),
						"CharacterSkillsHank",
						"CharacterBioHank" );
					break;
				case PlayerType.Mavis:
					m_characterInfoDialog = m_dialogService.PushCharacterInfoDialog (
						m_playerType.ToString (),
						"CharacterSkillsMavis",
						"CharacterBioMavis"
					);
					break;
				case PlayerType.Pedro:
					m_characterInfoDialog = m_dialogService.PushCharacterInfoDialog (
						m_playerType.ToString (),
						"CharacterSkillsPedro",
						"CharacterBioPedro"
					);
					break;
				case PlayerType.Wendy:
					m_characterInfoDialog = m_dialogService.PushCharacterInfoDialog (
						m_playerType.ToString (),
						"CharacterSkillsWendy",
						"CharacterBioWendy"
					);
					break;
			}

			// Whichever dialog event fires first detaches both handlers.
			m_characterInfoDialog.OnTriggerSelect += this.M_CharacterInfoDialog_OnTriggerSelect;
			m_characterInfoDialog.OnTriggerClose += this.M_CharacterInfoDialog_OnTriggerClose;
		}

		/// <summary>
		/// The sound is chosen before the flip: closing the bio plays the negative sound, opening
		/// it the positive one. While the bio shows, the model and shadow are hidden; the chains
		/// stay visible only when the bio is closed and the card is locked.
		/// </summary>
		public void TriggerToggleInfo ()
		{
			m_audioService.Play2DSound ( m_showingBio ? "ButtonSelect_Negative" : "ButtonSelect_Positive" );

			m_showingBio = !m_showingBio;
			m_objectBioContainer.SetActive ( m_showingBio );
			m_characterSelectView.SetCharacterActive ( m_playerType, !m_showingBio );
			m_objectCharacterShadow.SetActive ( !m_showingBio );
			m_objectLockedChains.SetActive ( !m_showingBio && !m_unlocked );

			AnalyticsService analyticsService = GlobalDirector.Service<AnalyticsService> ();
			analyticsService.LogParameter ( "missionID", "NA" );
			analyticsService.LogParameter ( "missionName", "hotelOverview" );
			analyticsService.LogParameter ( "missionType", "regular" );
			analyticsService.LogParameter ( "UIAction", "click" );
			string uiName = m_playerType.ToString () + "Info";
			analyticsService.LogParameter ( "UIName", uiName );
			string uiLocation = string.Format ( "{0}_{1}", "characterSelect", uiName );
			analyticsService.LogParameter ( "UILocation", uiLocation );
			analyticsService.LogParameter ( "UIType", "button" );
			analyticsService.LogEvent ( "uiInteraction" );
		}

		#endregion

		/// <summary>
		/// Dimming hides all three buttons; undimming restores Select or Buy from m_unlocked and
		/// always shows Info.
		/// </summary>
		public void DarkenState ( bool state )
		{
			m_darkened = state;
			m_objectTitleDarken.SetActive ( state );
			m_objectPanelDarken.SetActive ( state );
			m_objectFreeRunDarken.SetActive ( state );
			// The free-run overlay is only wanted over a visible banner, which Refresh has already
			// set by the time the owner calls this.
			if ( !m_FreeRunBanner.activeSelf )
			{
				m_objectFreeRunDarken.SetActive ( false );
			}

			if ( state )
			{
				m_objectButtonSelect.SetActive ( false );
				m_objectButtonBuy.SetActive ( false );
				m_objectButtonInfo.SetActive ( false );
			}
			else
			{
				m_objectButtonSelect.SetActive ( m_unlocked );
				m_objectButtonBuy.SetActive ( !m_unlocked );
				m_objectButtonInfo.SetActive ( true );
			}
		}
	}
}
