/*
 * Drives the level select HUD: the currency, stars, energy and wolf-pup widgets, the hotel and
 * loot-box buttons with their badges, and the button handlers that hand off to
 * LevelSelectController or to global services. Initialise must run before Refresh or any handler,
 * because it fills every service field from GlobalDirector and attaches the canvas to the UI
 * camera. Most handlers first check the controller's Transitioning flag, write a fixed set of
 * analytics parameters, log a uiInteraction event and then act. Refresh and
 * SetViewingZoneLevelsState both ask the controller for the loot-box notification level and pass
 * it to the badge.
 */
using CoreFramework;
using CoreFramework.Json;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    /// <summary>
    /// Main UI for level select.
    /// </summary>
    public sealed class LevelSelectUIView : MonoBehaviour
    {

        #region Private Attributes and Variables
        #region Unity Editor
        [SerializeField] private Canvas m_canvas;
        [SerializeField] private GameObject m_containerButtons;
        [SerializeField] private CurrencyUIItem m_currencyUIPremium;
        [SerializeField] private CurrencyUIItem m_currencyUIGrind;
        [SerializeField] private StarsUIItem m_starsUI;
        [SerializeField] private EnergyUIItem m_energyUI;
        [SerializeField] private WolfPupUIItem m_wolfpupUI;
        [SerializeField] private GameObject m_objectHotelButton;
        [SerializeField] private GameObject m_objectHotelNotification;
        [SerializeField] private GameObject m_freeRunBanner;
        [SerializeField] private GameObject m_lootBoxButtonNotification;
        [SerializeField] private TextMeshProUGUI m_lootBoxNotificationText;
        [SerializeField] private Animator m_animatorController;
        #endregion // Unity Editor

        /// <summary>
        /// Set by Initialise; its Transitioning flag gates most button handlers, and it carries out
        /// every view switch these handlers request.
        /// </summary>
        private LevelSelectController m_levelSelectController;
        private IAPService m_iapService;
        private LocationService m_locationService;
        /// <summary>
        /// This field and the dialog field below are filled with an as cast, so they stay null if
        /// the registered audio or dialog service is not the Goth subclass.
        /// </summary>
        private GothAudioService m_audioService;
        private GothDialogService m_dialogService;
        private HotelDataService m_hotelDataService;
        private ProgressionService m_progressionService;
        private AnalyticsService m_analyticsService;
        private LootBoxService m_lootBoxService;
        private LocalisationService m_localisationService;
        #endregion // Private Attributes and Variables


        #region MonoBehaviour Functions

		private void Awake()
        {
            // The handler is added to an event reached through the PsdkService type, so it is a
            // static event; the matching removal in OnDestroy stops it from calling a destroyed
            // view.
            PsdkService.OnNewEngagementState += OnNewEgagementState;
        }

        private void OnDestroy()
        {
            PsdkService.OnNewEngagementState -= OnNewEgagementState;
        }

        private void OnNewEgagementState()
        {
            // Unity's overloaded null check also skips an energy widget that has been destroyed,
            // not only one that was never assigned.
            if (m_energyUI != null)
            {
                m_energyUI.RefreshEnergyAmmount();
            }
        }
        #endregion // MonoBehaviour Functions


        #region Public Functions
        /// <summary>
        /// Initialise this UI instance.
        /// </summary>
        /// <param name="levelSelectController">LevelSelectController that owns us.</param>
        /// <param name="progressionService">ProgressionService om to get progression related values from.</param>
        /// <param name="camera">The UI camera.</param>
        public void Initialise(LevelSelectController levelSelectController, ProgressionService progressionService, Camera camera)
        {
            // Each service is fetched once and cached here, and the handlers below use these
            // fields without checking them.
            m_locationService = GlobalDirector.Service<LocationService>();
            m_canvas.worldCamera = camera;
            m_levelSelectController = levelSelectController;
            m_iapService = GlobalDirector.Service<IAPService>();
            m_audioService = (GlobalDirector.Service<CoreFramework.AudioService>() as GothAudioService);
            m_dialogService = (GlobalDirector.Service<DialogService>() as GothDialogService);
            m_hotelDataService = GlobalDirector.Service<HotelDataService>();
            // This field comes from GlobalDirector, while the progressionService argument is only
            // passed to the stars widget.
            m_progressionService = GlobalDirector.Service<ProgressionService>();
            m_analyticsService = CoreFramework.GlobalDirector.Service<AnalyticsService>();
            m_lootBoxService = GlobalDirector.Service<LootBoxService>();
            m_localisationService = CoreFramework.GlobalDirector.Service<LocalisationService>();
            // Both currency widgets are initialised with 0, and the energy widget with false.
            m_currencyUIPremium.Initialise(0);
            m_currencyUIGrind.Initialise(0);
            m_starsUI.Initialise(progressionService);
            m_energyUI.Initialise(false);
        }

        /// <summary>
        /// Refresh this UI instance.
        /// </summary>
        /// <param name="targetZone">Index of zone we're currently targeting.</param>
        public void Refresh(int targetZone)
        {
            FirstEncounterService firstEncounterService = GlobalDirector.Service<FirstEncounterService>();
            // The hotel button stays hidden until the "TutorialHotel5" encounter has been
            // recorded, and the badge logic below is skipped along with it.
            bool hotelUnlocked = firstEncounterService.IsEncountered("TutorialHotel5");
            SetHotelButtonState(hotelUnlocked);
            if (hotelUnlocked)
            {
                // If have earned enough stars to unlock new decor, then show notification on hotel button.
                int numStars = m_progressionService.GetTotalStars();
                // The badge logic runs only when the total is greater than the count stored in the
                // hotel data. For example, with 10 stored and 13 now, the decor table is asked
                // whether anything unlocks between 10 and 13, and the renovation check is also
                // made inside this branch.
                if (m_hotelDataService.HotelData.m_previousNumStars < numStars)
                {
                    bool showDecorNotification = m_hotelDataService.DecorDataTable.IsNewDecorUnlocked(m_hotelDataService.HotelData.m_previousNumStars, numStars);
                    bool showRenoNotification = false;
                    // If renovating and time remaining <= 0, show notification on hotel button.
                    if (m_hotelDataService.RenovationInProgress() && m_hotelDataService.GetRenovationTimeRemaining() <= 0.0f)
                    {
                        // A renovation whose remaining time is zero or less counts toward the
                        // badge.
                        showRenoNotification = true;
                    }

                    // Either flag on its own is enough to show the badge.
                    m_objectHotelNotification.SetActive(showDecorNotification || showRenoNotification);
                }
                else
                {
                    m_objectHotelNotification.SetActive(false);
                }
            }

            // The banner, the wolf-pup widget and the loot-box badge are refreshed whether or not
            // the hotel is unlocked.
            m_freeRunBanner.SetActive(m_levelSelectController.IsFreeRunAvailable());

            m_wolfpupUI.Refresh(targetZone);

            ShowLoowtBoxNotification(m_levelSelectController.ShowLootBoxNotification());
        }


        /// <summary>
        /// Sets the state of the hotel button.
        /// </summary>
        /// <param name="state"></param>
        public void SetHotelButtonState(bool state)
        {
            // Only the button's visibility changes here; the button's notification object is set
            // separately in Refresh.
            m_objectHotelButton.SetActive(state);
        }

        /// <summary>
        /// Set UI state for zone select.
        /// </summary>
        public void SetZoneSelectState()
        {
            // The stars widget is not touched here, while SetViewingZoneLevelsState hides it; for
            // the other widgets the two methods set opposite states.
            m_energyUI.gameObject.SetActive(false);
            m_wolfpupUI.gameObject.SetActive(false);
            m_currencyUIGrind.gameObject.SetActive(false);
            m_currencyUIPremium.gameObject.SetActive(false);
            m_containerButtons.SetActive(false);
        }

        /// <summary>
        /// Set UI to state when viewing zone.
        /// </summary>
        public void SetViewingZoneLevelsState()
        {
            m_starsUI.gameObject.SetActive(false);
            m_energyUI.gameObject.SetActive(true);
            m_wolfpupUI.gameObject.SetActive(true);
            m_currencyUIGrind.gameObject.SetActive(true);
            m_currencyUIPremium.gameObject.SetActive(true);
            m_containerButtons.SetActive(true);

            // The badge is recalculated on entering a zone, so it shows the controller's current
            // answer rather than the one from the last Refresh.
            ShowLoowtBoxNotification(m_levelSelectController.ShowLootBoxNotification());
        }

        /// <summary>
        /// Called by Back button.
        /// </summary>
        public void TriggerBack()
        {
            // Taps made during a transition produce neither the sound nor the switch.
            if (m_levelSelectController.Transitioning == false)
            {
                m_audioService.Play2DSound("ButtonSelect_Positive", 0);
                m_levelSelectController.TriggerViewZoneSelect();
            }
        }

        /// <summary>
        /// Back button -> Zone select
        /// </summary>
        public void TriggerZoneSelect()
        {
            if (!m_levelSelectController.Transitioning)
            {
                // log analytics
                m_analyticsService.LogParameter("missionID", "NA");
                // The parameters are logged one at a time before LogEvent, and the same block
                // appears in each handler with only UIName changed; here UILocation becomes
                // "hotelOverview_zoneSelect".
                m_analyticsService.LogParameter("missionName", "hotelOverview");
                m_analyticsService.LogParameter("missionType", "regular");
                m_analyticsService.LogParameter("UIAction", "click");

                string UIName = "zoneSelect";
                m_analyticsService.LogParameter("UIName", UIName);
                string UILocation = string.Format("{0}_{1}", "hotelOverview", UIName);
                m_analyticsService.LogParameter("UILocation", UILocation);

                m_analyticsService.LogParameter("UIType", "button");

                m_analyticsService.LogEvent("uiInteraction");

                // TriggerBack checks Transitioning again and plays the button sound, so this
                // handler plays no sound of its own.
                TriggerBack();
            }
        }

        /// <summary>
        /// Called by hotel button.
        /// </summary>
        public void TriggerShowHotel()
        {
            // Unlike the other handlers, this one does not check Transitioning, so the hotel
            // switch is requested even during a transition.
            m_audioService.Play2DSound("ButtonSelect_Positive", 0);

            // log analytics
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", "hotelOverview");
            m_analyticsService.LogParameter("missionType", "regular");
            m_analyticsService.LogParameter("UIAction", "click");

            string UIName = "hotel";
            m_analyticsService.LogParameter("UIName", UIName);
            string UILocation = string.Format("{0}_{1}", "hotelOverview", UIName);
            m_analyticsService.LogParameter("UILocation", UILocation);

            m_analyticsService.LogParameter("UIType", "button");

            m_analyticsService.LogEvent("uiInteraction");

            m_levelSelectController.SwitchToHotel();
        }

        /// <summary>
        /// Called by settings button.
        /// </summary>
        public void TriggerShowSettings()
        {
            if (!m_levelSelectController.Transitioning)
            {
                m_audioService.Play2DSound("ButtonSelect_Positive", 0);

                // log analytics
                m_analyticsService.LogParameter("missionID", "NA");
                m_analyticsService.LogParameter("missionName", "hotelOverview");
                m_analyticsService.LogParameter("missionType", "regular");
                m_analyticsService.LogParameter("UIAction", "click");

                string UIName = "settings";
                m_analyticsService.LogParameter("UIName", UIName);
                string UILocation = string.Format("{0}_{1}", "hotelOverview", UIName);
                m_analyticsService.LogParameter("UILocation", UILocation);

                m_analyticsService.LogParameter("UIType", "button");

                m_analyticsService.LogEvent("uiInteraction");


                // The settings dialog is pushed through the dialog service, and the controller is
                // not called.
                m_dialogService.PushSettingsDialog();
            }
        }

        public void TriggerShowLootboxes()
        {
            if (!m_levelSelectController.Transitioning)
            {
                // The top-bar widgets are hidden before the loot-box store view is requested,
                // while the button container stays active.
                m_starsUI.gameObject.SetActive(false);
                m_energyUI.gameObject.SetActive(false);
                m_wolfpupUI.gameObject.SetActive(false);
                m_currencyUIGrind.gameObject.SetActive(false);
                m_currencyUIPremium.gameObject.SetActive(false);

                // log analytics
                m_analyticsService.LogParameter("missionID", "NA");
                m_analyticsService.LogParameter("missionName", "hotelOverview");
                m_analyticsService.LogParameter("missionType", "regular");
                m_analyticsService.LogParameter("UIAction", "click");

                string UIName = "lootBox";
                m_analyticsService.LogParameter("UIName", UIName);
                string UILocation = string.Format("{0}_{1}", "hotelOverview", UIName);
                m_analyticsService.LogParameter("UILocation", UILocation);

                m_analyticsService.LogParameter("UIType", "button");

                m_analyticsService.LogEvent("uiInteraction");

                m_levelSelectController.TriggerViewLootBoxStore();
                // Here the sound plays after the view change is requested, while the other
                // handlers play it first.
                m_audioService.Play2DSound("ButtonSelect_Positive", 0);
            }
        }

        /// <summary>
        /// Called by store button.
        /// </summary>
        public void TriggerShowStore()
        {
            // Unlike the other handlers, this one logs buttonSource as "store" before the common
            // block and plays no button sound.
            if (!m_levelSelectController.Transitioning)
            {
                // send buttonSource CustomDimension
                m_analyticsService.LogParameter("buttonSource", "store");

                // log analytics
                m_analyticsService.LogParameter("missionID", "NA");
                m_analyticsService.LogParameter("missionName", "hotelOverview");
                m_analyticsService.LogParameter("missionType", "regular");
                m_analyticsService.LogParameter("UIAction", "click");

                string UIName = "store";
                m_analyticsService.LogParameter("UIName", UIName);
                string UILocation = string.Format("{0}_{1}", "hotelOverview", UIName);
                m_analyticsService.LogParameter("UILocation", UILocation);

                m_analyticsService.LogParameter("UIType", "button");

                m_analyticsService.LogEvent("uiInteraction");

                // The store is opened by passing IAPType.Pack.
                m_iapService.ShowStore(IAPType.Pack);
            }
        }

        /// <summary>
        /// Called by more apps button.
        /// </summary>
        public void TriggerShowMoreApps()
        {
            if (!m_levelSelectController.Transitioning)
            {
                m_audioService.Play2DSound("ButtonSelect_Positive", 0);

                // log analytics
                m_analyticsService.LogParameter("missionID", "NA");
                m_analyticsService.LogParameter("missionName", "hotelOverview");
                m_analyticsService.LogParameter("missionType", "regular");
                m_analyticsService.LogParameter("UIAction", "click");

                string UIName = "moreApps";
                m_analyticsService.LogParameter("UIName", UIName);
                string UILocation = string.Format("{0}_{1}", "hotelOverview", UIName);
                m_analyticsService.LogParameter("UILocation", UILocation);

                m_analyticsService.LogParameter("UIType", "button");

                m_analyticsService.LogEvent("uiInteraction");

                // The "moreApps" key is passed to LocationService.TryShowLocation.
                m_locationService.TryShowLocation("moreApps");
            }
        }

        public void TriggerShowCharacterSelect()
        {
            if (!m_levelSelectController.Transitioning)
            {
                m_audioService.Play2DSound("ButtonSelect_Positive", 0);

                // log analytics
                AnalyticsService analyticsService = GlobalDirector.Service<AnalyticsService>();

                // This handler uses an AnalyticsService it fetches itself instead of the cached
                // field, and adds rvImpression set to "NULL" to the usual parameters.
                analyticsService.LogParameter("missionID", "NA");
                analyticsService.LogParameter("missionName", "hotelOverview");
                analyticsService.LogParameter("missionType", "regular");
                analyticsService.LogParameter("rvImpression", "NULL");
                analyticsService.LogParameter("UIAction", "click");

                string UIName = "characterSelect";
                analyticsService.LogParameter("UIName", UIName);
                string UILocation = string.Format("{0}_{1}", "hotelOverview", UIName);
                analyticsService.LogParameter("UILocation", UILocation);

                analyticsService.LogParameter("UIType", "button");

                analyticsService.LogEvent("uiInteraction");

                m_levelSelectController.TriggerViewCharacterSelect(false, PlayerType.None);
            }
        }

		/// <summary>
		/// Shows the daily reward as a free special-offer dialog built from the given contents; the
		/// dialog is pushed with null and false, then given its title, picture, items and cost in
		/// that order.
		/// </summary>
		public void ShowDailyReward(LootBoxService lootBoxService, List<LootBoxContentsData> lootBoxContentsDatas)
		{
			SpecialOfferDialog specialOfferDialog = m_dialogService.PushSpecialOfferDialog(null, false);
			specialOfferDialog.SetTitle(m_localisationService.GetLocalisedText("Dialog", "DailyRewardTitle"), "lootBox_lootBoxKey");
			specialOfferDialog.SetPicture(SpecialOfferPicture.TimedLootbox);
			specialOfferDialog.SetItems(lootBoxContentsDatas);
			specialOfferDialog.SetCost(SpecialOfferCostType.Free, string.Empty);
			// The handler runs when the dialog reports a result; on either outcome it calls
			// RewardDaily and stores the current local time under "LastDailyReward" as the
			// ToBinary long written as a decimal string, with the two steps in opposite order.
			specialOfferDialog.OnDialogResult += delegate(SpecialOfferDialog _dialog, bool _isSuccess)
			{
				if (_isSuccess == true)
				{
					lootBoxService.RewardDaily();
					PlayerPrefs.SetString("LastDailyReward", DateTime.Now.ToBinary().ToString());
				}
                else
                {
					PlayerPrefs.SetString("LastDailyReward", DateTime.Now.ToBinary().ToString());
                    lootBoxService.RewardDaily();
                }
            };
		}

        #endregion // Public Functions
        

        #region Private Functions

        /// <summary>
        /// Maps the controller's notification level onto the loot-box badge and its animator; an
        /// enum value without a case changes nothing.
        /// </summary>
        private void ShowLoowtBoxNotification(LootBoxNotifications notificationType)
        {
            switch (notificationType)
            {
                case LootBoxNotifications.None:
	                m_animatorController.SetBool("Notification", false);
                    m_lootBoxButtonNotification.SetActive(false);
                    // Only the None case also resets the Notification trigger, so any pending
                    // trigger is cleared along with the bool.
                    m_animatorController.ResetTrigger("Notification");
                    m_lootBoxNotificationText.text = string.Empty;
                    break;

                case LootBoxNotifications.OnePlus:
					m_animatorController.SetBool("Notification", true);
                    m_lootBoxButtonNotification.SetActive(true);
                    // The badge text is the fixed string "1" or "2" for the two levels, not a
                    // count that is read from anywhere.
                    m_lootBoxNotificationText.text = "1";
                    break;

                case LootBoxNotifications.TwoPlus:
	                m_animatorController.SetBool("Notification", true);
                    m_lootBoxButtonNotification.SetActive(true);
                    m_lootBoxNotificationText.text = "2";
                    break;
            }
        }

        #endregion // Private Functions

    }
}
