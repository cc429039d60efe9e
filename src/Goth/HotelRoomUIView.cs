/*
 * Drives a hotel room's renovation overlay: start buttons for the paint and three decor slots, a
 * progress panel with a timer and a rush or finish label, and a decor purchase confirmation
 * showing a cost. Initialise must run before UpdateUI, the click handlers or a back press, because
 * it fetches the services they use and stores the scene controller they call. Refresh records the
 * room number, which GetMissionName puts into every analytics event. Each click handler logs a
 * uiInteraction event, plays a sound and then calls the controller. A back press zooms out only
 * while this view is active and the controller allows exit.
 */
namespace Goth
{
	using UnityEngine;
	using TMPro;
	using CoreFramework;

    public sealed class HotelRoomUIView : MonoBehaviour
    {
        /// <summary>
        /// Start-renovation buttons, one per slot; Refresh shows a button only while its slot still
        /// holds a starting paint or decor index.
        /// </summary>
        [SerializeField] GameObject m_objectStartRenovationPaint = null;
        [SerializeField] GameObject m_objectStartRenovationDecorLeft = null;
        [SerializeField] GameObject m_objectStartRenovationDecorMiddle = null;
        [SerializeField] GameObject m_objectStartRenovationDecorRight = null;
        /// <summary>
        /// Shown while a renovation is running; SetRushRenovationActive can also force it on.
        /// </summary>
        [SerializeField] GameObject m_renovationProgressObject = null;
        [SerializeField] TextMeshProUGUI m_textRenovationTime = null;
        [SerializeField] GameObject m_renovationCompleteObject = null;
        [SerializeField] GameObject m_renovationIncompleteObject = null;
        [SerializeField] TextMeshProUGUI m_textRenovationButton = null;
        [SerializeField] GameObject m_decorPurchaseConfirmationObject = null;
        [SerializeField] TextMeshProUGUI m_textDecorCost = null;
        [SerializeField] GameObject m_objectRushRenovation = null;

        private GothAudioService m_audioService = null;
        private LocalisationService m_localisationService = null;
        private HotelSceneController m_hotelController = null;
        private AnalyticsService m_analyticsService = null;
        /// <summary>
        /// -1 means Refresh has not run yet, so analytics uses the generic mission name.
        /// </summary>
        private int m_roomNumber = -1;
        private BackButtonService m_backButtonService;

        /// <summary>
        /// Runs when the object first activates, so the three text fields already have the Cyrillic
        /// font before any text is set.
        /// </summary>
        private void Awake()
        {
            // Cyrillic fix:
            TMP_FontAsset cyrillicFont = CoreFramework.GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            // A null font means the text fields keep the fonts set on the prefab.
            if (cyrillicFont != null)
            {
                m_textRenovationTime.font = cyrillicFont;
                m_textRenovationButton.font = cyrillicFont;
                m_textDecorCost.font = cyrillicFont;
            }
        }

        public void Initialise(HotelSceneController hotelController)
        {
            // The as cast gives null if the registered AudioService is not a GothAudioService.
            m_audioService = CoreFramework.GlobalDirector.Service<AudioService>() as GothAudioService;
            m_localisationService = CoreFramework.GlobalDirector.Service<LocalisationService>();
            m_hotelController = hotelController;
            m_analyticsService = CoreFramework.GlobalDirector.Service<AnalyticsService>();
            m_backButtonService = CoreFramework.GlobalDirector.Service<BackButtonService>();
            // Paired with the removal in OnDestroy, so a destroyed view stops receiving back
            // presses.
            m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;
        }

        /// <summary>
        /// Chooses between the start buttons and the progress panel; the purchase confirmation is
        /// hidden in both cases.
        /// </summary>
        public void Refresh(HotelRoomData roomData, HotelRenovationData renovationData)
        {
            m_decorPurchaseConfirmationObject.SetActive(false);
            m_roomNumber = roomData.m_roomNumber;

            // A null renovationData means no renovation is running. Each slot's button then
            // follows its own data, so if only the left decor still holds its starting index, only
            // the left button shows.
            if (renovationData == null)
            {
                m_objectStartRenovationPaint.SetActive(PaintData.IsStartingPaintIndex(roomData.m_backgroundID));
                m_objectStartRenovationDecorLeft.SetActive(DecorData.IsStartingDecorIndex(roomData.m_decorLeft));
                m_objectStartRenovationDecorMiddle.SetActive(DecorData.IsStartingDecorIndex(roomData.m_decorMiddle));
                m_objectStartRenovationDecorRight.SetActive(DecorData.IsStartingDecorIndex(roomData.m_decorRight));
                m_renovationProgressObject.SetActive(false);
            }
            else
            {
                m_objectStartRenovationPaint.SetActive(false);
                m_objectStartRenovationDecorLeft.SetActive(false);
                m_objectStartRenovationDecorMiddle.SetActive(false);
                m_objectStartRenovationDecorRight.SetActive(false);
                m_renovationProgressObject.SetActive(true);
            }
        }

        /// <summary>
        /// Replaces the start buttons with the purchase confirmation. For a grindCost of 250, the
        /// cost text reads "250".
        /// </summary>
        public void SetPreviewDecorUIState(int grindCost)
        {
            m_objectStartRenovationPaint.SetActive(false);
            m_objectStartRenovationDecorLeft.SetActive(false);
            m_objectStartRenovationDecorMiddle.SetActive(false);
            m_objectStartRenovationDecorRight.SetActive(false);

            m_decorPurchaseConfirmationObject.SetActive(true);
            m_textDecorCost.text = grindCost.ToString();
        }

        /// <summary>
        /// Exactly one of the complete and incomplete objects is active. For example,
        /// UpdateUI(true, 90f) shows the incomplete object, a formatted 90-second timer and the
        /// rush label. UpdateUI(false) shows the complete object, clears the timer and shows the
        /// finish label.
        /// </summary>
        public void UpdateUI(bool inProgress, float timeRemaining = 0.0f)
        {
            m_renovationCompleteObject.SetActive(!inProgress);
            m_renovationIncompleteObject.SetActive(inProgress);

            if (inProgress)
            {
                m_textRenovationTime.text = TimeUtils.GetFormattedTime(timeRemaining);
                m_textRenovationButton.text = m_localisationService.GetLocalisedText("Game", "ButtonRushRenovation");
            }
            else
            {
                m_textRenovationTime.text = string.Empty;
                m_textRenovationButton.text = m_localisationService.GetLocalisedText("Game", "ButtonFinishRenovation");
            }
        }

        /// <summary>
        /// Each handler sets its parameters first and logs the uiInteraction event last. The
        /// location joins a prefix and the UI name with an underscore, here "hotel_renovatePaint".
        /// </summary>
        public void TriggerRenovatePaint()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", GetMissionName());
            m_analyticsService.LogParameter("missionType", "regular");
            m_analyticsService.LogParameter("UIAction", "click");
            string uiName = "renovatePaint";
            m_analyticsService.LogParameter("UIName", uiName);
            string uiLocation = string.Format("{0}_{1}", "hotel", uiName);
            m_analyticsService.LogParameter("UILocation", uiLocation);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");
            m_audioService.Play2DSound("ButtonSelect_Positive");
            m_hotelController.TriggerRenovation(HotelSceneController.RenovationTarget.Paint);
        }

        /// <summary>
        /// Same sequence as the paint handler; only the UI name and the renovation target differ.
        /// </summary>
        public void TriggerRenovateDecorLeft()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", GetMissionName());
            m_analyticsService.LogParameter("missionType", "regular");
            m_analyticsService.LogParameter("UIAction", "click");
            string uiName = "renovateLeft";
            m_analyticsService.LogParameter("UIName", uiName);
            string uiLocation = string.Format("{0}_{1}", "hotel", uiName);
            m_analyticsService.LogParameter("UILocation", uiLocation);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");
            m_audioService.Play2DSound("ButtonSelect_Positive");
            m_hotelController.TriggerRenovation(HotelSceneController.RenovationTarget.DecorLeft);
        }

        /// <summary>
        /// The analytics name for the middle slot is "renovateCenter", not a name built from the
        /// enum.
        /// </summary>
        public void TriggerRenovateDecorMiddle()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", GetMissionName());
            m_analyticsService.LogParameter("missionType", "regular");
            m_analyticsService.LogParameter("UIAction", "click");
            string uiName = "renovateCenter";
            m_analyticsService.LogParameter("UIName", uiName);
            string uiLocation = string.Format("{0}_{1}", "hotel", uiName);
            m_analyticsService.LogParameter("UILocation", uiLocation);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");
            m_audioService.Play2DSound("ButtonSelect_Positive");
            m_hotelController.TriggerRenovation(HotelSceneController.RenovationTarget.DecorMiddle);
        }

        /// <summary>
        /// Same sequence again, for the right decor slot.
        /// </summary>
        public void TriggerRenovateDecorRight()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", GetMissionName());
            m_analyticsService.LogParameter("missionType", "regular");
            m_analyticsService.LogParameter("UIAction", "click");
            string uiName = "renovateRight";
            m_analyticsService.LogParameter("UIName", uiName);
            string uiLocation = string.Format("{0}_{1}", "hotel", uiName);
            m_analyticsService.LogParameter("UILocation", uiLocation);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");
            m_audioService.Play2DSound("ButtonSelect_Positive");
            m_hotelController.TriggerRenovation(HotelSceneController.RenovationTarget.DecorRight);
        }

        /// <summary>
        /// Logs as "hotel_renovateComplete" before asking the controller to finish the renovation.
        /// </summary>
        public void TriggerFinishRenovation()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", GetMissionName());
            m_analyticsService.LogParameter("missionType", "regular");
            m_analyticsService.LogParameter("UIAction", "click");
            string uiName = "renovateComplete";
            m_analyticsService.LogParameter("UIName", uiName);
            string uiLocation = string.Format("{0}_{1}", "hotel", uiName);
            m_analyticsService.LogParameter("UILocation", uiLocation);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");
            m_audioService.Play2DSound("ButtonSelect_Positive");
            m_hotelController.FinishRenovation(false);
        }

        /// <summary>
        /// Uses the "decorationCatalogue" prefix instead of "hotel", giving
        /// "decorationCatalogue_decorationConfirm".
        /// </summary>
        public void TriggerConfirmPurchaseDecor()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", GetMissionName());
            m_analyticsService.LogParameter("missionType", "regular");
            m_analyticsService.LogParameter("UIAction", "click");
            string uiName = "decorationConfirm";
            m_analyticsService.LogParameter("UIName", uiName);
            string uiLocation = string.Format("{0}_{1}", "decorationCatalogue", uiName);
            m_analyticsService.LogParameter("UILocation", uiLocation);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");

            m_audioService.Play2DSound("ButtonSelect_Positive");
            m_hotelController.TriggerConfirmPurchaseDecor();
        }

        /// <summary>
        /// Plays the negative sound, unlike the other click handlers.
        /// </summary>
        public void TriggerCancelPurchaseDecor()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", GetMissionName());
            m_analyticsService.LogParameter("missionType", "regular");
            m_analyticsService.LogParameter("UIAction", "click");
            string uiName = "decorationCancel";
            m_analyticsService.LogParameter("UIName", uiName);
            string uiLocation = string.Format("{0}_{1}", "decorationCatalogue", uiName);
            m_analyticsService.LogParameter("UILocation", uiLocation);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");
            m_audioService.Play2DSound("ButtonSelect_Negative");
            m_hotelController.TriggerCancelPurchaseDecor();
        }

        /// <summary>
        /// Flips each start button on its own, so the buttons are not forced into one state. If
        /// Refresh had shown only the paint button, this hides it and shows all three decor
        /// buttons.
        /// </summary>
        public void TriggerToggleRenovation()
        {
            bool previous = m_objectStartRenovationPaint.activeSelf;
            m_objectStartRenovationPaint.SetActive(!m_objectStartRenovationPaint.activeSelf);
            m_objectStartRenovationDecorLeft.SetActive(!m_objectStartRenovationDecorLeft.activeSelf);
            m_objectStartRenovationDecorMiddle.SetActive(!m_objectStartRenovationDecorMiddle.activeSelf);
            m_objectStartRenovationDecorRight.SetActive(!m_objectStartRenovationDecorRight.activeSelf);

            // The sound follows the paint button's state before the flip: hiding it plays the
            // positive sound and showing it plays the negative one.
            m_audioService.Play2DSound(previous ? "ButtonSelect_Positive" : "ButtonSelect_Negative");
        }

        /// <summary>
        /// Activates the whole view, hides every start button and panel, and then shows just the
        /// one button for the tutorial target.
        /// </summary>
        public void TutorialRevealRenovationButton(HotelSceneController.RenovationTarget renovationTarget)
        {
            gameObject.SetActive(true);
            m_objectStartRenovationPaint.SetActive(false);
            m_objectStartRenovationDecorLeft.SetActive(false);
            m_objectStartRenovationDecorMiddle.SetActive(false);
            m_objectStartRenovationDecorRight.SetActive(false);
            m_decorPurchaseConfirmationObject.SetActive(false);
            m_renovationCompleteObject.SetActive(false);
            m_renovationProgressObject.SetActive(false);

            // A target without a case here leaves every start button hidden. The incomplete and
            // rush objects are not changed by this method.
            switch (renovationTarget)
            {
                case HotelSceneController.RenovationTarget.DecorLeft:
                    m_objectStartRenovationDecorLeft.SetActive(true);
                    break;
                case HotelSceneController.RenovationTarget.DecorMiddle:
                    m_objectStartRenovationDecorMiddle.SetActive(true);
                    break;
                case HotelSceneController.RenovationTarget.DecorRight:
                    m_objectStartRenovationDecorRight.SetActive(true);
                    break;
                case HotelSceneController.RenovationTarget.Paint:
                    m_objectStartRenovationPaint.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// True forces the progress panel on, but false leaves it as it was. The start buttons and
        /// the purchase confirmation are hidden either way.
        /// </summary>
        public void SetRushRenovationActive(bool state)
        {
            if (state)
            {
                m_renovationProgressObject.SetActive(true);
            }
            m_objectRushRenovation.SetActive(state);

            m_objectStartRenovationPaint.SetActive(false);
            m_objectStartRenovationDecorLeft.SetActive(false);
            m_objectStartRenovationDecorMiddle.SetActive(false);
            m_objectStartRenovationDecorRight.SetActive(false);
            m_decorPurchaseConfirmationObject.SetActive(false);
        }

		public bool IsPurchaseDecorUiActive()
        {
            // Checks the view's own GameObject rather than the confirmation object. activeSelf
            // ignores whether any parent is active.
            return gameObject.activeSelf;
        }

        private string GetMissionName()
        {
            // Room 3 gives "hotelRoom3"; before Refresh runs the name is "hotelRenovation".
            return m_roomNumber != -1 ? "hotelRoom" + m_roomNumber.ToString() : "hotelRenovation";
        }

        private void OnDestroy()
        {
            m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
        }

        private void OnBackButtonPressed()
        {
            // Views that are hidden ignore back presses, so only a visible room view reacts.
            if(!gameObject.activeSelf)
            {
                return;
            }

            // When the controller does not allow exit, the press does nothing.
            if (m_hotelController.AllowExit)
            {
                m_hotelController.TriggerZoomOut();
            }
        }
    }
}
