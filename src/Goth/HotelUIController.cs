/*
 * Builds the hotel scene's on-screen interface and switches it between states. Initialise loads
 * prefabs for these views and keeps references to them: room panel, decor and paint catalogs,
 * buy-floor prompt, room vignette, rush dialog, item highlight, renovation progress and debug
 * menu. It hides most of them again after loading. Most public methods dereference views that only
 * Initialise creates, so it must run first. The state methods then switch the inspector buttons
 * and those views on and off, while button callbacks log analytics parameters, send one
 * "uiInteraction" event and forward to the scene controller, dialog service or room panel. Two
 * DOTween sequences drive the room and hotel vignette fades.
 */
using CoreFramework;
using CoreFramework.Json;
using DG.Tweening;
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Monobehaviour attached to the main hotel UI, can change the UI based on game state
    /// </summary>
    public sealed class HotelUIController : MonoBehaviour
    {
        /// <summary>
        /// Resources paths loaded by ResourceUtils.LoadAndInstantiateGameObject in Initialise;
        /// being public, other classes can read them too.
        /// </summary>
        public const string k_prefabPathRoomUI = "Prefabs/UI/Hotel/HotelRoomUI";
        public const string k_prefabPathDecorCatalogUI = "Prefabs/UI/Hotel/RoomDecorCatalogUI";
        public const string k_prefabPathPaintCatalogUI = "Prefabs/UI/Hotel/RoomPaintCatalogUI";
        public const string k_prefabPathBuyFloorUI = "Prefabs/UI/Hotel/BuyNewFloorUI";

        public const string k_prefabPathRoomVignette = "Prefabs/Hotel/RoomVignette";
        public const string k_prefabPathRushDialog = "Prefabs/Dialogs/RushRenovationDialog";
        public const string k_prefabPathItemHighlight = "Prefabs/UI/Hotel/RoomItemSelectionCanvas";
        public const string k_prefabPathRenovationProgress = "Prefabs/UI/Hotel/RenovationProgressUI";

        /// <summary>
        /// Only this path is private; the debug menu it loads is kept in a local variable, not a
        /// field.
        /// </summary>
        private const string k_prefabPathDebugUI = "Prefabs/UI/Hotel/HotelDebugMenu";

        // Inspector Properties
        [SerializeField] private GameObject m_objectMainCanvas;
        /// <summary>
        /// Top-bar buttons; Awake and each state method turn these on or off.
        /// </summary>
        [SerializeField] private GameObject m_buttonHome;
        [SerializeField] private GameObject m_buttonZoomOut;
        [SerializeField] private GameObject m_buttonToggleRenovations;
        [SerializeField] private GameObject m_buttonSettings;

        /// <summary>
        /// Shown by SetMainHotelUIState; the two currency items start at 0 in Initialise and are
        /// made unclickable by SetIntroUIState.
        /// </summary>
        [SerializeField] private GameObject m_objectCurrenciesContainer;
        [SerializeField] private CurrencyUIItem m_currencyUIGrind;
        [SerializeField] private CurrencyUIItem m_currencyUIPremium;

        [SerializeField] private StarsUIItem m_starsUI;
        /// <summary>
        /// Whole-hotel overlay faded by TriggerHotelVignetteFade, separate from the per-room
        /// vignette below.
        /// </summary>
        [SerializeField] private CanvasGroup m_canvasGroupHotelVignette;

        // Private Members
        private HotelSceneController m_sceneController;

        /// <summary>
        /// Fetched from GlobalDirector in Initialise and null before it runs.
        /// </summary>
        private HotelDataService m_hotelDataService;
        private GothDialogService m_dialogService;
        private FirstEncounterService m_encounterService;
        private AnalyticsService m_analyticsService;

        /// <summary>
        /// Created from prefabs in Initialise; null until then, which is why
        /// IsPurchaseDecorUiActive checks m_roomUIView.
        /// </summary>
        private HotelRoomUIView m_roomUIView;
        private RoomDecorCatalogView m_decorCatalogView;
        private RoomPaintCatalogView m_paintCatalogView;
        private BuyFloorUIView m_buyFloorUIView;
        /// <summary>
        /// Instantiated once and reused: SetRoomVignetteActive moves it to a room and fades its
        /// canvas group in, SetRoomVignetteInactive fades it out.
        /// </summary>
        private GameObject m_roomVignetteObject;
        private CanvasGroup m_roomVignetteCanvasGroup;

        /// <summary>
        /// One dialog instance built under the dialog container in Initialise and re-pushed by
        /// PushRushDialog with a new cost each time.
        /// </summary>
        private RushRenovationDialog m_dialogRushRenovation;

        private RoomItemSelectionView m_roomItemSelectionView;
        private RoomRenovationProgressView m_renovationProgressView;

        // Camera transitions
        private Sequence m_sequenceRoomVignette;
        /// <summary>
        /// Each field holds the latest fade; the previous one is passed to TweenUtils.Stop before a
        /// new sequence replaces it.
        /// </summary>
        private Sequence m_sequenceHotelVignette;

        // Getters (for tutorial support)
        public StarsUIItem StarsUI => m_starsUI;
        /// <summary>
        /// Exposes an instance that only Initialise assigns, so it reads null before then.
        /// </summary>
        public RoomRenovationProgressView RoomRenovationProgressView => m_renovationProgressView;

        private void Awake()
        {
            // Runs before Initialise, so these two room-only buttons stay hidden until
            // SetRoomFocusUIState or SetLobbyFocusUIState enables zoom-out, or room focus enables
            // the toggle.
            m_buttonZoomOut.SetActive(false);
            m_buttonToggleRenovations.SetActive(false);
        }

        /// <summary>
        /// unlockableFloorIndex is the zero-based floor offered for purchase; its label value is
        /// (index + 1) * HotelFactory.k_floorOffset, so index 2 shows 3 * k_floorOffset, and the
        /// cost comes from HotelDataService.GetFloorCost(index).
        /// </summary>
        public void Initialise(LocalDirector localDirector, HotelSceneController sceneController, int unlockableFloorIndex)
        {
            m_sceneController = sceneController;

            m_analyticsService = GlobalDirector.Service<AnalyticsService>();
            m_hotelDataService = GlobalDirector.Service<HotelDataService>();
            m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;

            ProgressionService progressionService = GlobalDirector.Service<ProgressionService>();
            m_encounterService = GlobalDirector.Service<FirstEncounterService>();

            // Instantiate UI components
            GameObject uiObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathRoomUI);
            // Each view is created, initialised while active, then deactivated so it stays hidden
            // until a state method shows it.
            m_roomUIView = uiObject.GetComponentOrAssert<HotelRoomUIView>();
            m_roomUIView.Initialise(sceneController);
            uiObject.SetActive(false);

            GameObject uiDecorCatalog = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathDecorCatalogUI);
            m_decorCatalogView = uiDecorCatalog.GetComponentOrAssert<RoomDecorCatalogView>();
            m_decorCatalogView.Initialise(localDirector, sceneController);
            uiDecorCatalog.SetActive(false);

            GameObject uiPaintCatalog = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathPaintCatalogUI);
            m_paintCatalogView = uiPaintCatalog.GetComponentOrAssert<RoomPaintCatalogView>();
            m_paintCatalogView.Initialise(localDirector, sceneController);
            uiPaintCatalog.SetActive(false);

            GameObject uiBuyFloor = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathBuyFloorUI);
            m_buyFloorUIView = uiBuyFloor.GetComponentOrAssert<BuyFloorUIView>();
            m_buyFloorUIView.Initialise(sceneController);
            // The buy-floor prompt is not deactivated; it starts visible with this floor's label
            // and cost, computed as in RefreshBuyFloorUI.
            m_buyFloorUIView.Refresh((unlockableFloorIndex + 1) * HotelFactory.k_floorOffset, m_hotelDataService.GetFloorCost(unlockableFloorIndex));

            // Vignette object
            m_roomVignetteObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathRoomVignette);
            m_roomVignetteCanvasGroup = m_roomVignetteObject.GetComponentOrAssert<CanvasGroup>();
            m_roomVignetteObject.SetActive(false);

            // Rush dialog
            GameObject uiDialogRush = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathRushDialog, m_dialogService.DialogContainer);
            m_dialogRushRenovation = uiDialogRush.GetComponentOrAssert<RushRenovationDialog>();
            m_dialogRushRenovation.Initialise(m_dialogService);
            uiDialogRush.SetActive(false);

            // Room item highlight
            GameObject roomHighlightObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathItemHighlight);
            // Left active; RoomItemSelectionView hides its own markers in Awake.
            m_roomItemSelectionView = roomHighlightObject.GetComponentOrAssert<RoomItemSelectionView>();

            // Renovation progress UI
            GameObject renovationProgressObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathRenovationProgress);
            m_renovationProgressView = renovationProgressObject.GetComponentOrAssert<RoomRenovationProgressView>();
            m_renovationProgressView.Initialise(m_hotelDataService);

            // Debug UI
            GameObject debugMenuObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathDebugUI);
            HotelDebugMenu debugMenu = debugMenuObject.GetComponentOrAssert<HotelDebugMenu>();
            // The debug menu receives this controller so it can drive the states below.
            debugMenu.Initialise(localDirector, this);

            // Get the UI Items
            m_currencyUIGrind.Initialise(0);
            m_currencyUIPremium.Initialise(0);
            m_starsUI.Initialise(progressionService);
        }

        /// <summary>
        /// False before Initialise has created the room panel; afterwards the room panel decides.
        /// </summary>
        public bool IsPurchaseDecorUiActive()
        {
            if (m_roomUIView == null)
            {
                return false;
            }

            return m_roomUIView.IsPurchaseDecorUiActive();
        }

        /// <summary>
        /// Zoomed-out hotel view: currencies, main canvas, buy-floor prompt, home and settings
        /// shown; zoom-out, toggle-renovations and the room panel hidden.
        /// </summary>
        public void SetMainHotelUIState()
        {
            // Toggle off the room-specific button and UI canvas elements
            m_objectCurrenciesContainer.SetActive(true);
            m_objectMainCanvas.SetActive(true);
            m_buttonZoomOut.SetActive(false);
            m_buttonToggleRenovations.SetActive(false);

            // Disable room objects
            m_roomUIView.gameObject.SetActive(false);

            // Show the buy floor prompt
            m_buyFloorUIView.gameObject.SetActive(true);

            // Show the home button and settings button
            m_buttonHome.SetActive(true);
            m_buttonSettings.SetActive(true);
        }

        /// <summary>
        /// The toggle-renovations button appears only for a fully renovated room. Room panel cases:
        /// no renovation in the hotel shows it with null renovation data; renovation in this room
        /// shows it with renovationData; renovation in another room leaves the panel's active state
        /// as it was.
        /// </summary>
        public void SetRoomFocusUIState(HotelRoomData roomData, bool renovationInHotel, bool renovatingThisRoom = false, HotelRenovationData renovationData = null, bool enableZoomOutButton = true, bool enableBackButton = true)
        {
            m_buttonZoomOut.SetActive(enableZoomOutButton);
            m_buttonToggleRenovations.SetActive(HotelDataService.IsRoomFullyRenovated(roomData));
            m_buttonHome.SetActive(enableBackButton);
            m_buttonSettings.SetActive(false);

            m_buyFloorUIView.gameObject.SetActive(false);

            if (renovationInHotel)
            {
                if (renovatingThisRoom)
                {
                    m_roomUIView.gameObject.SetActive(true);
                    m_roomUIView.Refresh(roomData, renovationData);
                }
            }
            else
            {
                m_roomUIView.gameObject.SetActive(true);
                m_roomUIView.Refresh(roomData, null);
            }
        }

        /// <summary>
        /// Only the buttons change; the room panel, catalogs and buy-floor prompt keep their
        /// current state.
        /// </summary>
        public void SetLobbyFocusUIState()
        {
            m_buttonZoomOut.SetActive(true);
            m_buttonHome.SetActive(false);
            m_buttonSettings.SetActive(false);
        }

        /// <summary>
        /// A positive value, e.g. 42.5, shows the panel with that countdown; zero or less calls
        /// UpdateUI(false, 0) without changing whether the panel is active.
        /// </summary>
        public void UpdateRoomRenovationUI(float secondsRemaining)
        {
            if (secondsRemaining > 0.0f)
            {
                m_roomUIView.gameObject.SetActive(true);
                m_roomUIView.UpdateUI(true, secondsRemaining);
            }
            else
            {
                m_roomUIView.UpdateUI(false, 0.0f);
            }
        }

        /// <summary>
        /// Hides zoom-out, the room panel and toggle-renovations, then opens the catalog filtered
        /// to the target slot with the current decor left out.
        /// </summary>
        public void SetChangeDecorUIState(HotelSceneController.RenovationTarget renovationTarget, int currentDecorIndex)
        {
            m_buttonZoomOut.SetActive(false);

            m_roomUIView.gameObject.SetActive(false);
            m_buttonToggleRenovations.SetActive(false);

            m_decorCatalogView.gameObject.SetActive(true);
            m_decorCatalogView.Refresh(renovationTarget, currentDecorIndex);
        }

        /// <summary>
        /// Clears every slot highlight and closes the catalog; the buttons hidden on entry are not
        /// shown again here.
        /// </summary>
        public void ExitDecorUIState()
        {
            m_roomItemSelectionView.Reset();
            m_decorCatalogView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Closes the catalog and shows the room panel in preview mode with the grind cost.
        /// Highlight only switches markers on, so a previous slot stays lit until ExitDecorUIState
        /// or ExitPaintingUIState calls Reset.
        /// </summary>
        public void SetPreviewDecorUIState(HotelRoomView focusedRoom, HotelSceneController.RenovationTarget renovationTarget, int grindCost)
        {
            m_decorCatalogView.gameObject.SetActive(false);

            m_roomUIView.gameObject.SetActive(true);
            m_roomUIView.SetPreviewDecorUIState(grindCost);

            m_roomItemSelectionView.Highlight(focusedRoom, renovationTarget);
        }

        /// <summary>
        /// Only the highlight moves; the paint catalog stays open.
        /// </summary>
        public void SetPreviewPaintUIState(HotelRoomView focusedRoom, HotelSceneController.RenovationTarget renovationTarget)
        {
            m_roomItemSelectionView.Highlight(focusedRoom, renovationTarget);
        }

        /// <summary>
        /// Mirrors SetChangeDecorUIState for the paint catalog, passing true where the tutorial
        /// path passes false.
        /// </summary>
        public void SetChangePaintUIState(int currentPaintIndex)
        {
            m_buttonZoomOut.SetActive(false);

            m_roomUIView.gameObject.SetActive(false);
            m_buttonToggleRenovations.SetActive(false);

            m_paintCatalogView.gameObject.SetActive(true);
            m_paintCatalogView.Refresh(currentPaintIndex, true);
        }

        public void ExitPaintingUIState()
        {
            m_roomItemSelectionView.Reset();
            m_paintCatalogView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Same label and cost formula as Initialise, e.g. floorIndex 0 gives 1 * k_floorOffset.
        /// </summary>
        public void RefreshBuyFloorUI(int floorIndex)
        {
            m_buyFloorUIView.Refresh((floorIndex + 1) * HotelFactory.k_floorOffset, m_hotelDataService.GetFloorCost(floorIndex));
        }

        // Button callback functions
        public void TriggerZoomOut()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", "hotelRenovation");
            m_analyticsService.LogParameter("missionType", "regular");

            m_analyticsService.LogParameter("UIAction", "click");
            string UIname = "zoomOut";
            m_analyticsService.LogParameter("UIName", UIname);
            string location = string.Format("{0}_{1}", "hotel", UIname);
            m_analyticsService.LogParameter("UILocation", location);
            m_analyticsService.LogParameter("UIType", "button");

            m_analyticsService.LogEvent("uiInteraction");
            m_sceneController.TriggerZoomOut();
        }

        /// <summary>
        /// Same logging pattern with UILocation "hotel_settings" and UIType "closeButton", then the
        /// dialog service pushes the settings dialog.
        /// </summary>
        public void TriggerSettingsDialog()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", "hotelRenovation");
            m_analyticsService.LogParameter("missionType", "regular");

            m_analyticsService.LogParameter("UIAction", "click");
            string UIname = "settings";
            m_analyticsService.LogParameter("UIName", UIname);
            string location = string.Format("{0}_{1}", "hotel", UIname);
            m_analyticsService.LogParameter("UILocation", location);
            m_analyticsService.LogParameter("UIType", "closeButton");

            m_analyticsService.LogEvent("uiInteraction");

            m_dialogService.PushSettingsDialog();
        }

        /// <summary>
        /// Moves the vignette to the room, activates it at alpha 0 and fades to targetAlpha with
        /// InSine over tweenDuration; e.g. targetAlpha 0.6 and duration 0.5 reaches 0.6 after half
        /// a second.
        /// </summary>
        public void SetRoomVignetteActive(Vector3 roomPosition, float tweenDuration, float targetAlpha = 1f)
        {
            m_roomVignetteObject.transform.localPosition = roomPosition;
            m_roomVignetteObject.SetActive(true);
            m_roomVignetteCanvasGroup.alpha = 0.0f;

            TweenUtils.Stop(m_sequenceRoomVignette);
            m_sequenceRoomVignette = DOTween.Sequence();

            // Fade in the room vignette
            Tween fadeSepiaTween = m_roomVignetteCanvasGroup.DOFade(targetAlpha, tweenDuration).SetEase(Ease.InSine);

            m_sequenceRoomVignette.Append(fadeSepiaTween);
        }

        /// <summary>
        /// Alpha is forced to 1 first, so a vignette faded in to 0.6 jumps to 1 before fading to 0
        /// with OutSine.
        /// </summary>
        public void SetRoomVignetteInactive(float tweenDuration)
        {
            m_roomVignetteCanvasGroup.alpha = 1.0f;

            TweenUtils.Stop(m_sequenceRoomVignette);
            m_sequenceRoomVignette = DOTween.Sequence();

            // Fade out the room vignette
            Tween fadeSepiaTween = m_roomVignetteCanvasGroup.DOFade(0.0f, tweenDuration).SetEase(Ease.OutSine);

            m_sequenceRoomVignette.Append(fadeSepiaTween);

            // Deactivation is appended after the fade, so the object is switched off only once the
            // fade-out sequence reaches its end.
            m_sequenceRoomVignette.AppendCallback(() => { m_roomVignetteObject.SetActive(false); });
        }

        // Tutorial functions
        public void SetIntroUIState()
        {
            m_buttonZoomOut.SetActive(false);
            m_buttonHome.SetActive(false);
            m_buttonSettings.SetActive(false);

            m_buyFloorUIView.gameObject.SetActive(false);

            bool encounterTutorialHotel3 = m_encounterService.IsEncountered("TutorialHotel3");
            m_roomUIView.SetRushRenovationActive(encounterTutorialHotel3);
            m_roomUIView.gameObject.SetActive(false);

            m_currencyUIGrind.SetClickable(false);
            m_currencyUIPremium.SetClickable(false);
        }

        /// <summary>
        /// Updates the reused dialog's cost, pushes it as a priority dialog and returns it so the
        /// caller can act on its result.
        /// </summary>
        public RushRenovationDialog PushRushDialog(int premiumCost)
        {
            m_dialogRushRenovation.Refresh(premiumCost);
            m_dialogService.PushPriorityDialog(m_dialogRushRenovation);

            return m_dialogRushRenovation;
        }

        /// <summary>
        /// Fades the hotel overlay to fully opaque or transparent over a fixed 0.8 seconds,
        /// replacing any running fade.
        /// </summary>
        public void TriggerHotelVignetteFade(bool active)
        {
            TweenUtils.Stop(m_sequenceHotelVignette);
            m_sequenceHotelVignette = DOTween.Sequence();

            float alpha = (active ? 1.0f : 0.0f);
            Tween vignetteTween = m_canvasGroupHotelVignette.DOFade(alpha, 0.8f);
            m_sequenceHotelVignette.Append(vignetteTween);
        }

        /// <summary>
        /// Logs with UILocation "hotel_toggleRenovations", then the room panel performs the toggle.
        /// </summary>
        public void TriggerToggleRenovation()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", "hotelRenovation");
            m_analyticsService.LogParameter("missionType", "regular");

            m_analyticsService.LogParameter("UIAction", "click");
            string UIname = "toggleRenovations";
            m_analyticsService.LogParameter("UIName", UIname);
            string location = string.Format("{0}_{1}", "hotel", UIname);
            m_analyticsService.LogParameter("UILocation", location);
            m_analyticsService.LogParameter("UIType", "button");

            m_analyticsService.LogEvent("uiInteraction");
            m_roomUIView.TriggerToggleRenovation();
        }

        public void TutorialRevealRenovationButton(HotelSceneController.RenovationTarget renovationTarget)
        {
            m_roomUIView.TutorialRevealRenovationButton(renovationTarget);
        }

        /// <summary>
        /// Passes -1 as the current decor so, unless a decor id is -1, no entry is hidden; then
        /// every other entry of the slot's type is darkened.
        /// </summary>
        public void TutorialRevealDecorCatalog(HotelSceneController.RenovationTarget renovationTarget, int decorIndex)
        {
            m_roomUIView.gameObject.SetActive(false);

            m_decorCatalogView.gameObject.SetActive(true);
            m_decorCatalogView.Refresh(renovationTarget, -1);

            m_decorCatalogView.TutorialHighlightDecor(decorIndex);
        }

        public void TutorialClearHighlighting()
        {
            m_decorCatalogView.TutorialClearHighlighting();
        }

        /// <summary>
        /// Opens the paint catalog with -1 as the current paint and false as the second flag,
        /// unlike SetChangePaintUIState.
        /// </summary>
        public void TutorialRevealPaintCatalog()
        {
            m_roomUIView.gameObject.SetActive(false);

            m_paintCatalogView.gameObject.SetActive(true);
            m_paintCatalogView.Refresh(-1, false);
        }

        public void SetRushRenovationActive(bool state)
        {
            m_roomUIView.SetRushRenovationActive(state);
        }

        public void DisableRoomUI()
        {
            m_roomUIView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Canvas, home and settings follow the flag together; zoom-out is hidden in both cases.
        /// </summary>
        public void TutorialSetHomeButtonState(bool state)
        {
            m_objectMainCanvas.SetActive(state);
            m_buttonHome.SetActive(state);
            m_buttonSettings.SetActive(state);
            m_buttonZoomOut.SetActive(false);
        }

        /// <summary>
        /// Hides the room panel, its rush option, the paint catalog and all slot highlights; the
        /// decor catalog is left as it is.
        /// </summary>
        public void TutorialClearHotelUI()
        {
            m_roomUIView.gameObject.SetActive(false);
            m_roomUIView.SetRushRenovationActive(false);
            m_paintCatalogView.gameObject.SetActive(false);
            m_roomItemSelectionView.Reset();
        }

        public void TriggerRevealDecorateProgress()
        {
            m_roomUIView.gameObject.SetActive(true);
        }

        /// <summary>
        /// Shows the room panel with its rush option enabled.
        /// </summary>
        public void TriggerEnableRushRenovationButton()
        {
            m_roomUIView.gameObject.SetActive(true);
            m_roomUIView.SetRushRenovationActive(true);
        }
    }
}
