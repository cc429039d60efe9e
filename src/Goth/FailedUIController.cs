using CoreFramework;
using System;
using TMPro;
using UnityEngine;

namespace Goth
{
	/// <summary>
	/// The level-failed screen (the LevelFailedContainer prefab), shown after the player turns the
	/// revive down. It offers a retry, marked with its energy price when the retry costs energy,
	/// and a quit back to the level-select map; the level controller does both.
	/// </summary>
	public sealed class FailedUIController : MonoBehaviour
	{
		#region Constants

		private const string k_uiLocation = "popupLevelFailed";

		#endregion

		#region Events

		public event Action OnRetry;
		public event Action OnQuit;

		#endregion

		#region Fields (Serialised)

		[SerializeField] private TextMeshProUGUI m_textLevelTitle = null;
		[SerializeField] private TextMeshProUGUI m_textCharacterName = null;
		[SerializeField] private GameObject m_objectEnergyCost = null;
		[SerializeField] private EnergyUIItem m_energyUI = null;

		#endregion

		#region Fields (Non-Serialised)

		private EnergyService m_energyService = null;
		private IAPService m_iapService = null;
		private GothDialogService m_dialogService = null;
		private GothAudioService m_audioService = null;
		private AnalyticsService m_analyticsService = null;
		private LocalisationService m_localisationService = null;
		private BackButtonService m_backButtonService = null;

		private int m_levelNumber = 0;

		#endregion

		#region MonoBehaviour

		private void Awake()
		{
			// The Cyrillic font is swapped in only when the language service returns one.
			TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
			if (cyrillicFont != null)
			{
				m_textLevelTitle.font = cyrillicFont;
				m_textCharacterName.font = cyrillicFont;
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
		/// Must run before Show, since the services and the energy display are set up here.
		/// </summary>
		public void Initialise(int levelNumber)
		{
			m_levelNumber = levelNumber;

			m_energyService = GlobalDirector.Service<EnergyService>();
			m_iapService = GlobalDirector.Service<IAPService>();
			m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
			m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
			m_analyticsService = GlobalDirector.Service<AnalyticsService>();
			m_localisationService = GlobalDirector.Service<LocalisationService>();

			// Unsubscribing first means a repeated Initialise leaves exactly one handler attached.
			m_backButtonService = GlobalDirector.Service<BackButtonService>();
			m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
			m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;

			m_energyUI.Initialise(false);
		}

		/// <summary>
		/// Opens the screen for the character that failed. isFreeLevel means the retry costs no
		/// energy; infinite energy and levels that need none are free as well, as the level
		/// controller's retry treats them.
		/// </summary>
		public void Show(PlayerType playerType, bool isFreeLevel)
		{
			// Replaces the "0" placeholder in the localised title with the level number.
			string levelTitle = m_localisationService.GetLocalisedText("Game", "LevelTitle");
			m_textLevelTitle.text = levelTitle.Inject("0", m_levelNumber.ToString());

			if (GothIdentifiers.k_characterNames.ContainsKey(playerType))
			{
				m_textCharacterName.text = m_localisationService.GetLocalisedText("Game", GothIdentifiers.k_characterNames[playerType]);
			}
			else
			{
				m_textCharacterName.text = string.Empty;
			}

			bool retryCostsEnergy = !isFreeLevel && !m_energyService.IsInfinite() && EnergyConfig.DoesLevelRequireEnergy(m_levelNumber);
			m_objectEnergyCost.SetActive(retryCostsEnergy);

			gameObject.SetActive(true);
			m_energyUI.RefreshEnergyAmmount();
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// The retry button. The level controller checks the energy, opening the out-of-energy
		/// dialog when there is none.
		/// </summary>
		public void TriggerRetry()
		{
			LogButtonClicked("retry");
			m_audioService.Play2DSound("ButtonSelect_Positive");

			OnRetry.SafeInvoke();
		}

		public void TriggerQuit()
		{
			LogButtonClicked("quit");
			m_audioService.Play2DSound("ButtonSelect_Negative");

			OnQuit.SafeInvoke();
		}

		/// <summary>
		/// Plays the energy display's use ceremony for a paid retry; callback runs when it ends.
		/// </summary>
		public void TriggerEnergyUseCeremony(Action callback)
		{
			m_energyUI.TriggerEnergyUseCeremony(callback);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Back quits, as the quit button does, but only while this screen is the top-most thing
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

		private void LogButtonClicked(string uiName)
		{
			m_analyticsService.LogParameter("UIAction", "click");
			m_analyticsService.LogParameter("UIName", uiName);
			m_analyticsService.LogParameter("UILocation", string.Format("{0}_{1}", k_uiLocation, uiName));
			m_analyticsService.LogParameter("UIType", "button");
			m_analyticsService.LogEvent("uiInteraction");
		}

		#endregion
	}
}
