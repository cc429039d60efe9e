/*
 * Runs the hotel renovation scene around a finite-state machine built from the nested descriptor.
 * UI code calls the public Trigger methods. Each one checks the current FSM state, stores shared
 * values in fields such as the focused room, the renovation target and the pending purchase cost
 * and ID, and then either fires an FSM action or acts directly. The state start, update and exit
 * callbacks move the camera, switch UI modes and play audio, and the zooming states advance by
 * polling whether the camera has stopped. Purchases draw from the "DefaultPlayerBank" account,
 * record work through HotelDataService and log analytics. Initialise or InitialiseWithTutorial
 * must run before EntityUpdate ticks the machine, and tutorial steps arrive as notifications that
 * are observed only while the Tutorial state is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using CoreFramework;
using CoreFramework.Json;

namespace Goth {
    /// <summary>
    /// Holds the scene FSM and every service and view reference the flows need. EntityUpdate ticks
    /// the machine once per frame, and OnEntityDispose removes the listeners this class added.
    /// </summary>
    public sealed class HotelSceneController : Entity {
        /// <summary>
        /// Which part of a room a renovation changes. None is the value reset to between
        /// renovations, Paint selects the painting flow, and the three Decor values each pick one
        /// decor slot in the room data.
        /// </summary>
        public enum RenovationTarget {
            None,
            Paint,
            DecorLeft,
            DecorMiddle,
            DecorRight
        }
        public Camera Camera => m_cameraController.m_camera;
        /// <summary>
        /// False only while NewFloorCeremonyCR runs, between its first step and its final Back
        /// action.
        /// </summary>
        public bool AllowExit => m_allowExit;
        /// <summary>
        /// Transition table: each AddTransitionInfo maps an action taken in a source state to a
        /// target state. A zooming state moves on when the same action that started it is fired
        /// again, e.g. FocusRoom in Idle gives ZoomingInRoom, and FocusRoom fired by
        /// UpdateZoomingInRoomState gives RoomFocused.
        /// </summary>
        private sealed class HotelSceneFSMDescriptor : FSMDescriptor {
            public HotelSceneFSMDescriptor() {
                AddTransitionInfo(Action.FocusRoom, State.Idle, State.ZoomingInRoom);
                AddTransitionInfo(Action.FocusRoom, State.ZoomingInRoom, State.RoomFocused);
                AddTransitionInfo(Action.FocusLobby, State.Idle, State.ZoomingInLobby);
                AddTransitionInfo(Action.FocusLobby, State.ZoomingInLobby, State.LobbyFocused);
                // Decorate and Paint are listed only from RoomFocused, and TriggerRenovation
                // checks that state before firing either one.
                AddTransitionInfo(Action.Decorate, State.RoomFocused, State.Decorating);
                AddTransitionInfo(Action.Paint, State.RoomFocused, State.Painting);
                // The floor ceremony can start only from Idle, and the coroutine's closing Back
                // returns the machine to Idle.
                AddTransitionInfo(Action.TriggerNewFloorCeremony, State.Idle, State.NewFloorCeremony);
                AddTransitionInfo(Action.Back, State.RoomFocused, State.ZoomingOutRoom);
                AddTransitionInfo(Action.Back, State.ZoomingOutRoom, State.Idle);
                AddTransitionInfo(Action.Back, State.LobbyFocused, State.ZoomingOutLobby);
                AddTransitionInfo(Action.Back, State.ZoomingOutLobby, State.Idle);
                // Back from Decorating or Painting returns to RoomFocused rather than zooming out,
                // so the camera stays on the room after an edit ends.
                AddTransitionInfo(Action.Back, State.Decorating, State.RoomFocused);
                AddTransitionInfo(Action.Back, State.Painting, State.RoomFocused);
                AddTransitionInfo(Action.Back, State.NewFloorCeremony, State.Idle);
                // Tutorial is the source state of no other action, so interactions during the
                // tutorial go through notifications and direct calls, not transitions.
                AddTransitionInfo(Action.CompleteTutorial, State.Tutorial, State.Idle);
            }

            public enum State {
                Idle,
                Tutorial,
                ZoomingInRoom,
                RoomFocused,
                ZoomingOutRoom,
                ZoomingInLobby,
                LobbyFocused,
                ZoomingOutLobby,
                Decorating,
                Painting,
                NewFloorCeremony
            }

            public enum Action {
                FocusRoom,
                FocusLobby,
                Back,
                Decorate,
                Paint,
                TriggerNewFloorCeremony,
                CompleteTutorial
            }
        }

        /// <summary>
        /// Started in Initialise or InitialiseWithTutorial. Until then, the IsInState checks in the
        /// Trigger methods refer to a machine that has not begun.
        /// </summary>
        private FSM<HotelSceneFSMDescriptor> m_fsm;
        private HotelView m_view;
        private HotelUIController m_uiController;
        private HotelFXController m_fxController;
        private HotelCameraController m_cameraController;
        private HotelDataService m_hotelDataService;
        private HotelFactory m_hotelFactory;
        private BankService m_bankService;
        private GothDialogService m_dialogService;
        private LocalisationService m_localisationService;
        private LootBoxService m_lootBoxService;
        private GothAudioService m_audioService;
        private NotificationService m_notificationService;
        private RateService m_rateService;
        private AdsService m_adsService;
        private IAPService m_iapService;
        private ProgressionService m_progressionService;
        private AnalyticsService m_analyticsService;
        private BackButtonService m_backButtonService;

        /// <summary>
        /// Room that the camera is on or moving to. It is set by TriggerRoomClicked or
        /// StartTutorialState and read by nearly every renovation step, so it must be non-null in
        /// RoomFocused, Decorating and Painting and during tutorial purchases.
        /// </summary>
        private HotelRoomView m_focusedRoom;
        /// <summary>
        /// Set by TriggerRenovation or a tutorial notification. It goes back to None when
        /// Decorating or Painting exits, or after a tutorial decor purchase is confirmed.
        /// </summary>
        private RenovationTarget m_renovationTarget;
        /// <summary>
        /// Floor number of the next floor for sale. It is read from saved data once, and after each
        /// purchase it is kept by incrementing it here.
        /// </summary>
        private int m_unlockableFloorIndex;
        /// <summary>
        /// True when the focused room is the one under renovation. This gates the countdown refresh
        /// in UpdateRoomFocusedState and UpdateTutorialState.
        /// </summary>
        private bool m_viewingRenovatingRoom;
        /// <summary>
        /// One field shared by two flows: the Grind cost of a previewed decor item and the Premium
        /// cost of a rush. TriggerRushDialog overwrites it, so the decor preview and the rush
        /// dialog must not both depend on it at once.
        /// </summary>
        private int m_targetPurchaseCost;
        /// <summary>
        /// Decor ID chosen in ConfirmDecorPurchase and applied when TriggerConfirmPurchaseDecor
        /// runs.
        /// </summary>
        private int m_targetPurchaseID;
        private HotelFloorView m_targetUnlockableFloor;
        /// <summary>
        /// Kept together with the dialog reference below. Every handler that closes the dialog
        /// clears both and unhooks its three events.
        /// </summary>
        private bool m_rushDialogVisible;
        private RushRenovationDialog m_rushRenovationDialog;
        /// <summary>
        /// First room of the first floor, set when the tutorial starts. CompleteRenovation gives no
        /// loot box for completing this room.
        /// </summary>
        private HotelRoomView m_firstRoom;
        /// <summary>
        /// Catalogue entry the tutorial points at. It is reused when a tutorial decor purchase is
        /// cancelled, so the catalogue reopens in the same place.
        /// </summary>
        private int m_tutorialDecorIndex;
        /// <summary>
        /// Tells RemoveObservers that the first room's click event has a handler attached.
        /// </summary>
        private bool m_listeningRoomOneClicks;
        private bool m_allowExit = true;

        /// <summary>
        /// Sentinel meaning "no tutorial". StartTutorialState accepts only 1 through 6 and logs an
        /// error for any other value, including this one.
        /// </summary>
        private int m_activeTutorialIndex = int.MinValue;

        /// <summary>
        /// Collects global services and the scene's factory. It subscribes to the back button, adds
        /// a small satisfaction to RateService and registers a start, update and exit callback per
        /// state, with null or omitted meaning none. The FSM is not started here.
        /// </summary>
        public HotelSceneController(LocalDirector localDirector, HotelView view, HotelUIController uiController, HotelCameraController cameraController, HotelFXController fxController) : base(localDirector) {
            // The as casts give null if the registered audio or dialog service is not the Goth
            // subtype.
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            m_hotelDataService = GlobalDirector.Service<HotelDataService>();
            m_hotelFactory = localDirector.GetFactory<HotelFactory>();
            m_view = view;
            m_bankService = GlobalDirector.Service<BankService>();
            m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_lootBoxService = GlobalDirector.Service<LootBoxService>();
            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_adsService = GlobalDirector.Service<AdsService>();
            m_iapService = GlobalDirector.Service<IAPService>();
            m_progressionService = GlobalDirector.Service<ProgressionService>();
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();
            m_backButtonService = GlobalDirector.Service<BackButtonService>();
            // Removed again in OnEntityDispose, so the service does not keep calling a disposed
            // controller.
            m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;
            m_rateService = GlobalDirector.Service<RateService>();
            m_rateService.AddSmallSatisfaction();
            
            m_cameraController = cameraController;
            // Camera limits depend on the floor count, so they are set again after a floor
            // purchase adds one.
            m_cameraController.SetBounds(m_hotelDataService.GetNumFloors());
            
            m_unlockableFloorIndex = m_hotelDataService.HotelData.GetUnlockableFloorIndex();
            m_uiController = uiController;
            m_uiController.Initialise(localDirector, this, m_unlockableFloorIndex);
            m_fxController = fxController;

            m_fsm = new FSM<HotelSceneFSMDescriptor>();
            m_fsm.AddStateBinding(HotelSceneFSMDescriptor.State.Idle, StartIdleState, null, ExitIdleState);
            m_fsm.AddStateBinding(HotelSceneFSMDescriptor.State.Tutorial, StartTutorialState, UpdateTutorialState, ExitTutorialState);
            m_fsm.AddStateBinding(HotelSceneFSMDescriptor.State.ZoomingInRoom, StartZoomingInRoomState, UpdateZoomingInRoomState);
            m_fsm.AddStateBinding(HotelSceneFSMDescriptor.State.RoomFocused, StartRoomFocusedState, UpdateRoomFocusedState);
            m_fsm.AddStateBinding(HotelSceneFSMDescriptor.State.ZoomingOutRoom, StartZoomingOutRoomState, UpdateZoomingOutRoomState, ExitZoomingOutRoomState);
            m_fsm.AddStateBinding(HotelSceneFSMDescriptor.State.ZoomingInLobby, StartZoomingInLobbyState, UpdateZoomingInLobbyState);
            // LobbyFocused has no callbacks, and only a Back action moves it on.
            m_fsm.AddStateBinding(HotelSceneFSMDescriptor.State.LobbyFocused);
            m_fsm.AddStateBinding(HotelSceneFSMDescriptor.State.ZoomingOutLobby, StartZoomingOutLobbyState, UpdateZoomingOutLobbyState, ExitZoomingOutLobbyState);
            m_fsm.AddStateBinding(HotelSceneFSMDescriptor.State.Decorating, StartDecoratingState, null, ExitDecoratingState);
            m_fsm.AddStateBinding(HotelSceneFSMDescriptor.State.Painting, StartPaintingState, null, ExitPaintingState);
            m_fsm.AddStateBinding(HotelSceneFSMDescriptor.State.NewFloorCeremony, StartNewFloorCeremony);
        }

        /// <summary>
        /// Removes tutorial observers even if the tutorial never ran. RemoveObservers tolerates
        /// that because it removes observers by handler.
        /// </summary>
        public override void OnEntityDispose() {
            RemoveObservers();
            m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
        }

        /// <summary>
        /// Builders are refreshed before the FSM starts, so StartIdleState works on an up-to-date
        /// view. Each analytics parameter is logged before the LogEvent call it accompanies, the
        /// same order used throughout this class.
        /// </summary>
        public void Initialise() {
            m_view.RefreshBuilders(m_hotelDataService, false);
            m_fsm.Start(HotelSceneFSMDescriptor.State.Idle);
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", "hotelRenovation");
            m_analyticsService.LogParameter("isTutorial", false);
            m_analyticsService.LogParameter("hotelAction", "hotelEntry");
            m_analyticsService.LogEvent("hotelAction");
        }

        /// <summary>
        /// The tutorial index is stored before Start because Start runs StartTutorialState, which
        /// reads it straight away.
        /// </summary>
        public void InitialiseWithTutorial(int tutorialIndex) {
            m_view.RefreshBuilders(m_hotelDataService, false);
            m_activeTutorialIndex = tutorialIndex;
            m_fsm.Start(HotelSceneFSMDescriptor.State.Tutorial);
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", "hotelRenovation");
            m_analyticsService.LogParameter("isTutorial", true);
            m_analyticsService.LogParameter("hotelAction", "hotelEntry");
            m_analyticsService.LogEvent("hotelAction");
        }

        /// <summary>
        /// Clicks are ignored outside Idle, so a click during a zoom or an edit cannot replace
        /// m_focusedRoom. The room is set before the action because StartZoomingInRoomState targets
        /// it.
        /// </summary>
        public void TriggerRoomClicked(HotelRoomView roomView) {
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Idle)) {
                m_focusedRoom = roomView;
                m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.FocusRoom);
            }
        }

        public void TriggerLobbyClicked() {
        }

        /// <summary>
        /// Both checks are separate ifs. After the first Back the state is ZoomingOutRoom, so the
        /// second check does not also fire.
        /// </summary>
        public void TriggerZoomOut() {
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.RoomFocused)) {
                m_focusedRoom = null;
                m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Back);
            }
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.LobbyFocused)) {
                m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Back);
            }
        }

        /// <summary>
        /// Outside Paint, every value, None included, fires Decorate, and StartDecoratingState logs
        /// an error for a target that is not a decor slot. In Tutorial no transition happens: the
        /// target is stored and sent in the notification data under "RenovationTarget" for the
        /// tutorial script.
        /// </summary>
        public void TriggerRenovation(RenovationTarget renovationTarget) {
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.RoomFocused)) {
                m_renovationTarget = renovationTarget;
                if (renovationTarget == RenovationTarget.Paint) {
                    m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Paint);
                    return; 
                }
                m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Decorate);
            }
            else if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial)) {
                var data = new Dictionary<string, object> {
                    { "RenovationTarget", renovationTarget }
                };
                m_renovationTarget = renovationTarget;
                m_notificationService.PostNotification(GothNotifications.k_tutorialRenovationButtonPressed, null, data);
            }
        }

        /// <summary>
        /// Back from Decorating returns to RoomFocused, and ExitDecoratingState resets the target
        /// and the decor UI.
        /// </summary>
        public void TriggerExitRenovation() {
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Decorating)) {
                m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Back);
            }
        }

        /// <summary>
        /// Back from Painting runs ExitPaintingState, which restores the room's saved colours over
        /// any preview.
        /// </summary>
        public void TriggerExitPainting() {
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Painting)) {
                m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Back);
            }
        }

        /// <summary>
        /// Nothing is withdrawn here. ConfirmDecorPurchase only previews the item, and the money is
        /// taken in TriggerConfirmPurchaseDecor after it checks the balance again. Outside the
        /// tutorial, a shortfall opens the Grind store; inside it, a shortfall only logs an error.
        /// </summary>
        public void TriggerPurchaseDecor(int decorID, int grindCost) {
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Decorating)) {
                var playerBank = m_bankService.GetAccount("DefaultPlayerBank");
                var canAfford = playerBank.CanAfford("Grind", grindCost);
                if (canAfford) {
                    ConfirmDecorPurchase(decorID, grindCost);
                }
                else {
                    m_analyticsService.LogParameter("buttonSource", "outOfCoins");
                    m_iapService.ShowStore(IAPType.Grind);
                }
            }
            else if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial)) {
                var playerBank = m_bankService.GetAccount("DefaultPlayerBank");
                var canAfford = playerBank.CanAfford("Grind", grindCost);
                if (!canAfford) {
                    Debug.LogError("Cannot afford decor purchase during tutorial");
                }
                else {
                    ConfirmDecorPurchase(decorID, grindCost);
                }
            }
            else {
                Debug.LogErrorFormat("Unhandled state: {0}", m_fsm.GetCurrentStateName());
            }
        }

        /// <summary>
        /// Unlike decor, paint is paid for at once with no preview confirmation step. In Painting,
        /// the closing Back leads to StartRoomFocusedState, which reads the renovation data that
        /// SetRenovating has just recorded.
        /// </summary>
        public void TriggerPurchasePaint(int paintID, int grindCost) {
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Painting)) {
                var playerBank = m_bankService.GetAccount("DefaultPlayerBank");
                var canAfford = playerBank.CanAfford("Grind", grindCost);
                if (canAfford) {
                    playerBank.Withdraw("Grind", grindCost);
                    // Only records the pending renovation. The room's own paint changes later, in
                    // CompleteRenovation.
                    m_hotelDataService.SetRenovating(m_focusedRoom, m_renovationTarget, paintID);
                    m_view.RefreshBuilders(m_hotelDataService, false);
                    m_audioService.Play2DSound("GrindCurrency");
                    
                    m_analyticsService.LogParameter("isTutorial", m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial));
                    m_analyticsService.LogParameter("hotelLevel", 1);
                    m_analyticsService.LogEvent("hotelLevel");
                    // Logged before the state changes, because the transaction event reads the
                    // focused room's current background ID to choose its item type.
                    LogDecorationTransactionEvent(RenovationTarget.Paint, paintID, grindCost);

                    m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Back);
                }
                else {
                    m_analyticsService.LogParameter("buttonSource", "outOfCoins");
                    m_iapService.ShowStore(IAPType.Grind);
                }
            }
            else if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial)) {
                var playerBank = m_bankService.GetAccount("DefaultPlayerBank");
                var canAfford = playerBank.CanAfford("Grind", grindCost);
                if (!canAfford) {
                    Debug.LogError("Cannot afford decor purchase during tutorial");
                }
                else {
                    playerBank.Withdraw("Grind", grindCost);
                    m_hotelDataService.SetRenovating(m_focusedRoom, m_renovationTarget, paintID);
                    m_view.RefreshBuilders(m_hotelDataService, false);
                    m_audioService.Play2DSound("GrindCurrency");
                    
                    m_analyticsService.LogParameter("isTutorial", m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial));
                    m_analyticsService.LogParameter("hotelLevel", 1);
                    m_analyticsService.LogEvent("hotelLevel");
                    LogDecorationTransactionEvent(RenovationTarget.Paint, paintID, grindCost);

                    // The tutorial branch stays in Tutorial. It tells the tutorial script that the
                    // renovation started and clears the hotel UI instead of transitioning.
                    m_notificationService.PostNotification(GothNotifications.k_tutorialRenovationStarted);
                    m_uiController.TutorialClearHotelUI();
                }
            }
            else {
                Debug.LogErrorFormat("Unhandled state: {0}", m_fsm.GetCurrentStateName());
            }
        }

        /// <summary>
        /// Preview only: nothing is saved. ExitPaintingState later reloads the colours from the
        /// room's background ID.
        /// </summary>
        public void SetTemporaryRoomColours(Color targetColour, Color targetSecondaryColour) {
            m_uiController.SetPreviewPaintUIState(m_focusedRoom, m_renovationTarget);
            m_focusedRoom.SetPaintColours(targetColour, targetSecondaryColour);
        }

        /// <summary>
        /// Swaps in the prefab that the data service names for this decor ID, in the slot given by
        /// m_renovationTarget. The swap stays until ResetTargetRoomDecor, ClearDecoration or
        /// CompleteRenovation replaces it.
        /// </summary>
        public void SetTemporaryDecoration(int decorID) {
            var prefabName = $"Prefabs/Hotel/Decor/{m_hotelDataService.GetDecorPrefabName(decorID)}";
            m_focusedRoom.UpdateDecoration(m_renovationTarget, prefabName);
        }

        /// <summary>
        /// Works only in Idle. The balance is checked here to decide between the confirm dialog and
        /// the store, and checked again in OnPurchaseFloorConfirmed because the balance can change
        /// while the dialog is open.
        /// </summary>
        public void TriggerPurchaseFloor() {
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Idle)) {
                var floorCost = m_hotelDataService.GetFloorCost(m_unlockableFloorIndex);
                var playerBank = m_bankService.GetAccount("DefaultPlayerBank");
                var canAfford = playerBank.CanAfford("Grind", floorCost);
                if (canAfford) {
                    m_audioService.Play2DSound("ButtonSelect_Positive");
                    var dialogView = m_dialogService.PushPurchaseConfirmationDialog(IAPType.Grind, IAPType.Grind, floorCost);
                    // Both handlers remove both subscriptions, so the dialog's events cannot reach
                    // this controller twice.
                    dialogView.OnPurchaseConfirmed += OnPurchaseFloorConfirmed;
                    dialogView.OnPurchaseCancelled += OnPurchaseFloorCancelled;
                }
                else {
                    m_analyticsService.LogParameter("buttonSource", "outOfCoins");
                    m_iapService.ShowStore(IAPType.Grind);
                }
            }
        }

        /// <summary>
        /// Completes the purchase using the cost and ID stored by ConfirmDecorPurchase.
        /// ClearDecoration removes the preview so the room keeps its old look until the renovation
        /// finishes. If the player cannot pay, TriggerCancelPurchaseDecor restores the decor.
        /// </summary>
        public void TriggerConfirmPurchaseDecor() {
            var playerBank = m_bankService.GetAccount("DefaultPlayerBank");
            var canAfford = playerBank.CanAfford("Grind", m_targetPurchaseCost);
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial)) {
                if (canAfford) {
                    playerBank.Withdraw("Grind", m_targetPurchaseCost);
                    m_hotelDataService.SetRenovating(m_focusedRoom, m_renovationTarget, m_targetPurchaseID);
                    m_focusedRoom.ClearDecoration(m_renovationTarget);
                    m_view.RefreshBuilders(m_hotelDataService, false);
                    m_audioService.Play2DSound("GrindCurrency");
                    
                    m_analyticsService.LogParameter("isTutorial", m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial));
                    m_analyticsService.LogParameter("hotelLevel", 1);
                    m_analyticsService.LogEvent("hotelLevel");
                    // Runs before m_renovationTarget is reset to None, because the transaction
                    // event reads the target slot.
                    LogDecorationTransactionEvent(m_renovationTarget, m_targetPurchaseID, m_targetPurchaseCost);

                    // The tutorial branch has no transition, so it repeats the work of
                    // ExitDecoratingState and StartRoomFocusedState by hand. It resets the target,
                    // leaves the decor UI, shows the renovation UI for this room and calls
                    // UpdateRoomFocusedState once to fill in the countdown.
                    m_renovationTarget = RenovationTarget.None;
                    m_uiController.ExitDecorUIState();

                    m_viewingRenovatingRoom = true;
                    var renovationData = m_hotelDataService.HotelData.m_renovationData;
                    m_uiController.SetRoomFocusUIState(m_focusedRoom.m_roomData, true, true, renovationData, false, false);
                    // The rush button stays off until UpdateTutorialState sees that the timer has
                    // run out.
                    m_uiController.SetRushRenovationActive(false);
                    UpdateRoomFocusedState();

                    m_notificationService.PostNotification(GothNotifications.k_tutorialRenovationStarted);
                }
                else {
                    Debug.LogError("Cannot afford to purchase decor when confirming");
                    TriggerCancelPurchaseDecor();
                }
            }
            else {
                if (canAfford) {
                    playerBank.Withdraw("Grind", m_targetPurchaseCost);
                    m_hotelDataService.SetRenovating(m_focusedRoom, m_renovationTarget, m_targetPurchaseID);
                    m_focusedRoom.ClearDecoration(m_renovationTarget);
                    m_view.RefreshBuilders(m_hotelDataService, false);
                    m_audioService.Play2DSound("GrindCurrency");

                    m_analyticsService.LogParameter("isTutorial", m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial));
                    m_analyticsService.LogParameter("hotelLevel", 1);
                    m_analyticsService.LogEvent("hotelLevel");
                    LogDecorationTransactionEvent(m_renovationTarget, m_targetPurchaseID, m_targetPurchaseCost);

                    // Back from Decorating runs ExitDecoratingState, and then
                    // StartRoomFocusedState finds the new renovation for this room.
                    m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Back);
                }
                else {
                    Debug.LogError("Cannot afford to purchase decor when confirming");
                    TriggerCancelPurchaseDecor();
                }
            }
        }

        /// <summary>
        /// Puts the room's saved decor back over the preview. In the tutorial, the catalogue
        /// reopens at the stored slot and index; otherwise Back leaves the edit mode.
        /// </summary>
        public void TriggerCancelPurchaseDecor() {
            ResetTargetRoomDecor();
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial)) {
                m_uiController.TutorialRevealDecorCatalog(m_renovationTarget, m_tutorialDecorIndex);
            }
            else {
                m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Back);
            }
        }

        public override void EntityUpdate() {
            m_fsm.UpdateFSM();
        }

        /// <summary>
        /// Shows the new-decor dialog only if some decor unlocks between the stored star count and
        /// the current one. The stored count is updated and saved whenever stars have risen, even
        /// when nothing unlocked, so each range is checked only once. Example: stored 10 and
        /// current 13 checks unlocks for 10 to 13, then stores 13.
        /// </summary>
        private void StartIdleState() {
            m_uiController.RoomRenovationProgressView.SetActive(true);
            var currentStars = m_progressionService.GetTotalStars();
            var previousStars = m_hotelDataService.HotelData.m_previousNumStars;
            if (previousStars < currentStars) {
                var decorsUnlocked = m_hotelDataService.DecorDataTable.IsNewDecorUnlocked(previousStars, currentStars);
                if (decorsUnlocked) {
                    var title = m_localisationService.GetLocalisedText("Dialog", "HotelNewDecorTitle");
                    var body = m_localisationService.GetLocalisedText("Dialog", "HotelNewDecorBody");
                    m_dialogService.PushSingleButtonDialog(title, body);
                }
                m_hotelDataService.HotelData.m_previousNumStars = currentStars;
                m_hotelDataService.Save();
            }
        }

        /// <summary>
        /// The ambient particles switched off here come back on in StartZoomingOutRoomState and
        /// NewFloorCeremonyCR.
        /// </summary>
        private void ExitIdleState() {
            m_uiController.RoomRenovationProgressView.SetActive(false);
            m_view.LobbyView.SetAmbientParticlesState(false); 
        }

        /// <summary>
        /// The focus call gets a null callback. Arrival is detected instead by
        /// UpdateZoomingInRoomState polling IsMoving.
        /// </summary>
        private void StartZoomingInRoomState() {
            m_audioService.Play2DSound("ZoomIn");
            m_cameraController.FocusOnRoom(m_focusedRoom, null, HotelCameraController.k_cameraFocusDuration);
            m_cameraController.SetCameraPanActive(false);
            m_uiController.TriggerHotelVignetteFade(false);
            m_uiController.SetRoomVignetteActive(m_focusedRoom.transform.position, 0.8f, 1f);
        }

        /// <summary>
        /// Fires FocusRoom again on the first frame the camera is still, which the table maps from
        /// ZoomingInRoom to RoomFocused.
        /// </summary>
        private void UpdateZoomingInRoomState() {
            if (!m_cameraController.IsMoving()) {
                m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.FocusRoom);
            }
        }

        /// <summary>
        /// Picks one of three UI setups: no renovation anywhere, a renovation in another room (flag
        /// set, no data), or a renovation in this room, matched by floor number and room number,
        /// with data and a countdown. CompleteRenovation also calls this to reset the UI.
        /// </summary>
        private void StartRoomFocusedState() {
            m_viewingRenovatingRoom = false;
            if (m_hotelDataService.RenovationInProgress()) {
                var renovationData = m_hotelDataService.HotelData.m_renovationData;
                var floorNumber = m_focusedRoom.m_floorView.m_floorNumber;
                var roomNumber = m_focusedRoom.m_roomNumber;
                if (renovationData.m_floor == floorNumber && renovationData.m_room == roomNumber) {
                    m_uiController.SetRoomFocusUIState(m_focusedRoom.m_roomData, true, true, renovationData, true, true);
                    m_viewingRenovatingRoom = true;
                    UpdateRoomFocusedState();
                }
                else {
                    m_uiController.SetRoomFocusUIState(m_focusedRoom.m_roomData, true, false, null, true, true);
                }
            }
            else {
                m_uiController.SetRoomFocusUIState(m_focusedRoom.m_roomData, false, false, null, true, true);
            }
        }

        /// <summary>
        /// Runs every frame in RoomFocused and from the tutorial update. When no renovation is in
        /// progress the time stays 0, so the UI shows the renovation as finished.
        /// </summary>
        private void UpdateRoomFocusedState() {
            if (m_viewingRenovatingRoom) {
                var timeRemaining = 0f;
                if (m_hotelDataService.RenovationInProgress()) {
                    timeRemaining = m_hotelDataService.GetRenovationTimeRemaining();
                }
                m_uiController.UpdateRoomRenovationUI(timeRemaining);
            }
        }

        /// <summary>
        /// Returns true only when CompleteRenovation ran. It returns false outside RoomFocused and
        /// Tutorial, when there is no renovation data, and when a rush dialog is opened instead.
        /// Example outside the tutorial: 30 seconds left and not rushed opens a rush dialog and
        /// returns false, while a rushed call completes at once and returns true.
        /// </summary>
        public bool FinishRenovation(bool rushed = false) {
            var validState = m_fsm.IsInState(HotelSceneFSMDescriptor.State.RoomFocused) || m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial);
            if (!validState) {
                return false;
            }
            var success = false;
            var renovationData = m_hotelDataService.HotelData.m_renovationData;
            if (renovationData == null) {
                return false;
            }
            
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial)) {
                if (rushed) {
                    CompleteRenovation(renovationData);
                    success = true;
                }
                else {
                    var timeRemaining = m_hotelDataService.GetRenovationTimeRemaining();
                    if (timeRemaining <= 0f) {
                        CompleteRenovation(renovationData);
                        success = true;
                    }
                    else {
                        // In the tutorial, a call made before time is up opens the rush dialog
                        // only after the "TutorialHotel4" encounter is recorded; before that, it
                        // does nothing and returns false.
                        var tutorialHotel4Encountered = GlobalDirector.Service<FirstEncounterService>().IsEncountered("TutorialHotel4");
                        if (tutorialHotel4Encountered) {
                            TriggerRushDialog(timeRemaining);
                        }
                    }
                }
            }
            else {
                var timeRemaining = m_hotelDataService.GetRenovationTimeRemaining();
                if (timeRemaining > 0f && !rushed) {
                    TriggerRushDialog(timeRemaining);
                }               
                else {
                    CompleteRenovation(renovationData);
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Any open rush dialog is dismissed, because its handlers act on m_focusedRoom, which is
        /// no longer on screen.
        /// </summary>
        private void StartZoomingOutRoomState() {
            m_audioService.Play2DSound("ZoomOut");
            m_cameraController.FocusOnHotel(false);
            m_uiController.SetMainHotelUIState();
            m_uiController.TriggerHotelVignetteFade(true);
            m_uiController.SetRoomVignetteInactive(0.8f);
            m_view.LobbyView.SetAmbientParticlesState(true);
            ForceRemoveRushDialog();
        }

        /// <summary>
        /// Back from ZoomingOutRoom goes to Idle once the camera settles. Camera panning returns in
        /// the exit callback below.
        /// </summary>
        private void UpdateZoomingOutRoomState() {
            if (!m_cameraController.IsMoving()) {
                m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Back);
            }
        }

        private void ExitZoomingOutRoomState() {
            m_cameraController.SetCameraPanActive(true);
        }

        /// <summary>
        /// Reads the decor ID now in the chosen slot so the catalogue can mark it. For a target
        /// that is not a decor slot, it logs an error and passes 0.
        /// </summary>
        private void StartDecoratingState() {
            var decorID = 0;
            switch (m_renovationTarget) {
                case RenovationTarget.DecorLeft: {
                    decorID = m_focusedRoom.m_roomData.m_decorLeft;
                    break;
                }
                case RenovationTarget.DecorMiddle: {
                    decorID = m_focusedRoom.m_roomData.m_decorMiddle;
                    break;
                }
                case RenovationTarget.DecorRight: {
                    decorID = m_focusedRoom.m_roomData.m_decorRight;
                    break;
                }
                default: {
                    Debug.LogErrorFormat("Invalid renovation target {0}", m_renovationTarget);
                    break;
                }
            }
            m_uiController.SetChangeDecorUIState(m_renovationTarget, decorID);
        }

        private void ExitDecoratingState() {
            m_renovationTarget = RenovationTarget.None;
            m_uiController.ExitDecorUIState();
        }

        /// <summary>
        /// Opens the paint catalogue with the room's current background ID as the starting point.
        /// </summary>
        private void StartPaintingState() {
            m_uiController.SetChangePaintUIState(m_focusedRoom.m_roomData.m_backgroundID);
        }

        /// <summary>
        /// Reloads the colours for the room's saved background ID, dropping any preview. A paint
        /// just bought is not visible until CompleteRenovation applies it.
        /// </summary>
        private void ExitPaintingState() {
            m_hotelDataService.GetRoomColours(m_focusedRoom.m_roomData.m_backgroundID, out Color primaryColour, out Color secondaryColour);
            m_focusedRoom.SetPaintColours(primaryColour, secondaryColour);
            m_focusedRoom.SetPaintColours(primaryColour, secondaryColour);

            m_renovationTarget = RenovationTarget.None;
            m_uiController.ExitPaintingUIState();
        }

        /// <summary>
        /// Finds the floor view whose number equals m_unlockableFloorIndex with a linear search. If
        /// none matches, it logs an error and returns without running the ceremony.
        /// </summary>
        private void StartNewFloorCeremony() {
            m_targetUnlockableFloor = null;
            foreach (var floorView in m_view.m_floorViews) {
                if (floorView.m_floorNumber == m_unlockableFloorIndex) {
                    m_targetUnlockableFloor = floorView;
                    break;
                }
            }
            if (m_targetUnlockableFloor == null) {
                Debug.LogErrorFormat("Failed to find floor: {0}", m_unlockableFloorIndex);
                return;
            }
            // Runs on GlobalDirector instead of this entity, and the coroutine ends by firing Back
            // itself.
            GlobalDirector.ExecuteCoroutine(NewFloorCeremonyCR());
        }

        /// <summary>
        /// Unhooks and dismisses the dialog before anything else, so it cannot fire again, then
        /// checks the balance again before withdrawing.
        /// </summary>
        private void OnPurchaseFloorConfirmed(PurchaseConfirmationDialog dialogView) {
            dialogView.OnPurchaseConfirmed -= OnPurchaseFloorConfirmed;
            dialogView.OnPurchaseCancelled -= OnPurchaseFloorCancelled;
            dialogView.TriggerDismiss();
            var playerBank = m_bankService.GetAccount("DefaultPlayerBank");
            var floorCost = m_hotelDataService.GetFloorCost(m_unlockableFloorIndex);
            var canAfford = playerBank.CanAfford("Grind", floorCost);
            if (!canAfford) {
                Debug.LogError("Confirmed purchase of a floor but the account cannot afford the purchase");
                return;
            }

            playerBank.Withdraw("Grind", floorCost);

            m_hotelFactory.PurchaseFloor(m_localDirector, m_view);
            m_hotelDataService.Save();
            // The pre-increment passes the next index to the buy UI, and StartNewFloorCeremony
            // later searches using this incremented value. Example: index 3 becomes 4, and both
            // the UI and the floor lookup use 4.
            m_uiController.RefreshBuyFloorUI(++m_unlockableFloorIndex);
            m_cameraController.SetBounds(m_hotelDataService.GetNumFloors());
            m_audioService.Play2DSound("GrindCurrency");

            m_analyticsService.LogParameter("isTutorial", m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial));
            m_analyticsService.LogParameter("hotelLevel", 100000);
            m_analyticsService.LogEvent("hotelLevel");
            m_analyticsService.LogParameter("impressionTrigger", "click");
            m_analyticsService.LogParameter("missionName", "hotelRenovation");

            const string transactionName = "use";
            // The balance entry records the Grind spent, and the payout records one floor as the
            // item received.
            var balance = new Dictionary<string, object> {
                { "virtualCurrencies", new List<object>() {
                    AnalyticsUtils.CreateVirtualCurrencyItem("softcurrency", "GRIND", floorCost),
                }}
            };
            var payout = new Dictionary<string, object> {
                { "items", new List<object>(){
                    AnalyticsUtils.CreateTransactionItem("newHotelFloor", "newHotelFloor", 1),
                }}
            };
            m_analyticsService.LogTransaction(transactionName, payout, balance, null, "TRADE");

            // The dialog is pushed only from Idle, which is where this action is listed as valid.
            m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.TriggerNewFloorCeremony);
        }

        private void OnPurchaseFloorCancelled(PurchaseConfirmationDialog dialogView) {
            dialogView.OnPurchaseConfirmed -= OnPurchaseFloorConfirmed;
            dialogView.OnPurchaseCancelled -= OnPurchaseFloorCancelled;
            dialogView.TriggerDismiss();
        }

        /// <summary>
        /// Charges Premium using the cost TriggerRushDialog stored. The withdrawal happens only
        /// after FinishRenovation returns true, so a rush that fails to complete costs nothing. A
        /// shortfall opens the Premium store instead.
        /// </summary>
        private void OnPurchaseRushConfirmed(RushRenovationDialog dialogView) {
            dialogView.OnPurchaseConfirmed -= OnPurchaseRushConfirmed;
            dialogView.OnWatchAdConfirmed -= OnRushByAdConfirmed;
            dialogView.OnPurchaseCancelled -= OnPurchaseRushCancelled;
            m_rushDialogVisible = false;
            m_rushRenovationDialog = null;
            var playerBank = m_bankService.GetAccount("DefaultPlayerBank");
            var canAfford = playerBank.CanAfford("Premium", m_targetPurchaseCost);
            if (!canAfford) {
                m_analyticsService.LogParameter("buttonSource", "outOfGems");
                m_iapService.ShowStore(IAPType.Premium);
            }
            else {
                var renovationFinished = FinishRenovation(true);
                if (renovationFinished) {
                    playerBank.Withdraw("Premium", m_targetPurchaseCost);
                    m_audioService.Play2DSound("PremiumCurrency");
                }
            }
        }

        /// <summary>
        /// Clears the dialog bookkeeping, logs the interaction with an impression count of 1, then
        /// shows a rewarded ad and leaves completion to OnAdClosed.
        /// </summary>
        private void OnRushByAdConfirmed(RushRenovationDialog dialogView) {
            dialogView.OnPurchaseConfirmed -= OnPurchaseRushConfirmed;
            dialogView.OnWatchAdConfirmed -= OnRushByAdConfirmed;
            dialogView.OnPurchaseCancelled -= OnPurchaseRushCancelled;
            m_rushDialogVisible = false;
            m_rushRenovationDialog = null;
            m_analyticsService.LogParameter("rvOrigin", "hotelRenovation");
            m_analyticsService.LogParameter("rvType", "rvBuild");
            var rvImpressionDictionary = new JsonDictionary() { { "rvImpression", 1 } };
            m_analyticsService.LogParameter("UIAction", "click");
            var uiName = "watchAd";
            m_analyticsService.LogParameter("UIName", uiName);
            var uiLocation = $"popupRushDecoration_{uiName}";
            m_analyticsService.LogParameter("UILocation", uiLocation);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction", rvImpressionDictionary);
            m_adsService.ShowRewardedAd(AdsService.AdType.RushBuild, OnAdClosed);
        }
        /// <summary>
        /// Completes as a rush only when the ad reports success. FinishRenovation still checks the
        /// state, so an ad that closes after the scene has moved on changes nothing.
        /// </summary>
        private void OnAdClosed(bool success) {
            if (success)
            {
                FinishRenovation(true);
            }
        }

        /// <summary>
        /// Cancelling only unhooks and forgets the dialog, and the renovation keeps running.
        /// </summary>
        private void OnPurchaseRushCancelled(RushRenovationDialog dialogView) {
            dialogView.OnPurchaseConfirmed -= OnPurchaseRushConfirmed;
            dialogView.OnWatchAdConfirmed -= OnRushByAdConfirmed;
            dialogView.OnPurchaseCancelled -= OnPurchaseRushCancelled;
            m_rushDialogVisible = false;
            m_rushRenovationDialog = null;
        }

        /// <summary>
        /// Restores the room's saved decor in the current target slot over any preview. For Paint
        /// or None it logs an error and changes nothing.
        /// </summary>
        private void ResetTargetRoomDecor() {
            var validDecor = true;
            var decorIndex = 0;
            switch (m_renovationTarget) {
                case RenovationTarget.DecorLeft: {
                    decorIndex = m_focusedRoom.m_roomData.m_decorLeft;
                    break;
                }
                case RenovationTarget.DecorMiddle: {
                    decorIndex = m_focusedRoom.m_roomData.m_decorMiddle;
                    break;
                }
                case RenovationTarget.DecorRight: {
                    decorIndex = m_focusedRoom.m_roomData.m_decorRight;
                    break;
                }
                default: {
                    validDecor = false;
                    Debug.LogError("Unexpected renovation target");
                    break;
                }
            }

            if (validDecor) {
                var prefabName = $"Prefabs/Hotel/Decor/{m_hotelDataService.GetDecorPrefabName(decorIndex)}";
                m_focusedRoom.UpdateDecoration(m_renovationTarget, prefabName);
            }
        }

        /// <summary>
        /// Ceremony script: it locks panning and exit, focuses the floor and waits for the camera.
        /// Then it waits 0.5 s, plays sound and reveal FX, waits 0.15 s before clearing the floor's
        /// locked objects and 1.4 s more, zooms back out and waits again. Finally it unlocks
        /// panning and exit and fires Back to Idle, giving 2.05 s of fixed delay plus the two
        /// camera moves.
        /// </summary>
        private IEnumerator NewFloorCeremonyCR() {
            m_cameraController.SetCameraPanActive(false);
            m_allowExit = false;
            m_cameraController.FocusOnFloor(m_targetUnlockableFloor, HotelCameraController.k_cameraFocusDuration);
            yield return new WaitUntil(() =>
            {
                return !m_cameraController.IsMoving();
            });
            yield return new WaitForSeconds(0.5f);
            m_audioService.Play2DSound("HotelUnlockFloor");
            m_audioService.Play2DSound("HotelFireworks");
            m_fxController.TriggerFloorReveal(m_targetUnlockableFloor);
            yield return new WaitForSeconds(0.15f);
            m_targetUnlockableFloor.ClearLockedObjects();
            yield return new WaitForSeconds(1.4f);
            m_cameraController.FocusOnHotel(false);
            m_uiController.TriggerHotelVignetteFade(true);
            // Turns the particles back on, since ExitIdleState switched them off when the ceremony
            // began.
            m_view.LobbyView.SetAmbientParticlesState(true);
            yield return new WaitUntil(() => {
                return !m_cameraController.IsMoving();
            });
            m_cameraController.SetCameraPanActive(true);
            m_allowExit = true;
            m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Back);
        }

        /// <summary>
        /// Starts the lobby zoom and switches to the lobby UI. UpdateZoomingInLobbyState fires
        /// FocusLobby once the camera stops, which leads to LobbyFocused.
        /// </summary>
        private void StartZoomingInLobbyState() {
            m_audioService.Play2DSound("ZoomIn");
            m_cameraController.FocusOnLobby(m_view.LobbyView);
            m_cameraController.SetCameraPanActive(false);
            m_uiController.SetLobbyFocusUIState();
        }

        private void UpdateZoomingInLobbyState() {
            if (!m_cameraController.IsMoving()) {
                m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.FocusLobby);
            }
        }

        /// <summary>
        /// Back from LobbyFocused starts this zoom-out, and the update below fires Back again to
        /// reach Idle once the camera is still.
        /// </summary>
        private void StartZoomingOutLobbyState() {
            m_audioService.Play2DSound("ZoomOut");
            m_cameraController.FocusOnHotel(true);
            m_uiController.SetMainHotelUIState();
        }

        private void UpdateZoomingOutLobbyState() {
            if (!m_cameraController.IsMoving()) {
                m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Back);
            }
        }

        private void ExitZoomingOutLobbyState() {
            m_cameraController.SetCameraPanActive(true);
        }

        /// <summary>
        /// Stores the choice for TriggerConfirmPurchaseDecor and shows the preview UI with its
        /// cost, plus the temporary prefab in the room.
        /// </summary>
        private void ConfirmDecorPurchase(int decorID, int grindCost) {
            m_targetPurchaseCost = grindCost;
            m_targetPurchaseID = decorID;
            m_uiController.SetPreviewDecorUIState(m_focusedRoom, m_renovationTarget, m_targetPurchaseCost);
            SetTemporaryDecoration(decorID);
        }

        /// <summary>
        /// Applies the finished renovation to m_focusedRoom. A decor slot gets the target ID in
        /// room data; paint goes through UpdatePaint, and then the colours for the room's
        /// background ID are applied. The old ID is kept to tell whether a starting item was
        /// replaced.
        /// </summary>
        private void CompleteRenovation(HotelRenovationData renovationData) {
            var decorUpdated = false;
            var oldID = 0;
            switch (renovationData.m_renovationTarget) {
                case RenovationTarget.DecorLeft: {
                    oldID = m_focusedRoom.m_roomData.m_decorLeft;
                    m_focusedRoom.m_roomData.m_decorLeft = renovationData.m_targetID;
                    decorUpdated = true;
                    break;
                }
                case RenovationTarget.DecorMiddle: {
                    oldID = m_focusedRoom.m_roomData.m_decorMiddle;
                    m_focusedRoom.m_roomData.m_decorMiddle = renovationData.m_targetID;
                    decorUpdated = true;
                    break;
                }
                case RenovationTarget.DecorRight: {
                    oldID = m_focusedRoom.m_roomData.m_decorRight;
                    m_focusedRoom.m_roomData.m_decorRight = renovationData.m_targetID;
                    decorUpdated = true;
                    break;
                }
                case RenovationTarget.Paint: {
                    oldID = m_focusedRoom.m_roomData.m_backgroundID;
                    m_focusedRoom.UpdatePaint(renovationData.m_targetID);
                    m_hotelDataService.GetRoomColours(m_focusedRoom.m_roomData.m_backgroundID, out Color primaryColour, out Color secondaryColour);
                    m_focusedRoom.SetPaintColours(primaryColour, secondaryColour);
                    break;
                }                
            }

            m_fxController.TriggerItemReveal(m_focusedRoom, renovationData.m_renovationTarget);
            m_audioService.Play2DSound("HotelUnlockFloor");


            // A renovation counts as unique only when it replaces a starting decor or paint item.
            // In that case the room is tested for being fully renovated, which decides the loot
            // box below.
            var isFirstRenovationCompletion = false;
            switch (renovationData.m_renovationTarget) {
                case RenovationTarget.DecorLeft:
                case RenovationTarget.DecorMiddle:
                case RenovationTarget.DecorRight: {
                    if (DecorData.IsStartingDecorIndex(oldID)) {
                        m_hotelDataService.IncrementUniqueRenovations();
                        isFirstRenovationCompletion = HotelDataService.IsRoomFullyRenovated(m_focusedRoom.m_roomData);
                    }
                    break;
                }
                case RenovationTarget.Paint: {
                    if (PaintData.IsStartingPaintIndex(oldID)) {
                        m_hotelDataService.IncrementUniqueRenovations();
                        isFirstRenovationCompletion = HotelDataService.IsRoomFullyRenovated(m_focusedRoom.m_roomData);
                    }
                    break;
                }
            }

            // Decor needs a prefab swap. Paint was already shown by the colour update above.
            if (decorUpdated) {
                var prefabName = $"Prefabs/Hotel/Decor/{m_hotelDataService.GetDecorPrefabName(renovationData.m_targetID)}";
                m_focusedRoom.UpdateDecoration(renovationData.m_renovationTarget, prefabName);
            }

            // The renovation data is cleared and saved before the builders refresh, so the view no
            // longer shows work in progress.
            m_hotelDataService.HotelData.m_renovationData = null;
            m_hotelDataService.Save();
            m_view.RefreshBuilders(m_hotelDataService, false);

            // The large satisfaction is added only in the loot box reward callback.
            if (isFirstRenovationCompletion && m_focusedRoom != m_firstRoom) {
                m_analyticsService.LogParameter("hotelLevel", 1000);
                m_analyticsService.LogEvent("hotelLevel");
                m_lootBoxService.RewardRenovationLootBox(() => { 
                    m_rateService.AddLargeSatisfaction();
                });
            }

            // In the tutorial, the room UI is disabled and the script is told that the decor was
            // added. Otherwise the room UI is rebuilt for a room with no renovation.
            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Tutorial)) {
                m_uiController.DisableRoomUI();
                m_notificationService.PostNotification(GothNotifications.k_tutorialNewDecorAdded);
            }
            else {
                StartRoomFocusedState();  // Resets the UI state
            }
        }

        /// <summary>
        /// Rounds up before asking for the cost, e.g. 12.2 seconds left is priced as 13. The cost
        /// goes into the shared field that OnPurchaseRushConfirmed reads.
        /// </summary>
        private void TriggerRushDialog(float secondsRemaining) {
            m_targetPurchaseCost = m_hotelDataService.GetRenovationRushCost(Mathf.CeilToInt(secondsRemaining));
            m_rushRenovationDialog = m_uiController.PushRushDialog(m_targetPurchaseCost);
            m_rushRenovationDialog.OnPurchaseConfirmed += OnPurchaseRushConfirmed;
            m_rushRenovationDialog.OnWatchAdConfirmed += OnRushByAdConfirmed;
            m_rushRenovationDialog.OnPurchaseCancelled += OnPurchaseRushCancelled;
            m_rushDialogVisible = true;
        }

        /// <summary>
        /// Ignored while the decor purchase UI is open. In the four focused or editing states it
        /// fires Back only if the store was not just dismissed and no rush dialog is up, so a press
        /// meant to close those does not also move the scene. In Idle the local director handles
        /// it, and in zooming, tutorial and ceremony states it does nothing.
        /// </summary>
        private void OnBackButtonPressed() {
            if (m_uiController.IsPurchaseDecorUiActive())
                return;

            if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Decorating) || 
                m_fsm.IsInState(HotelSceneFSMDescriptor.State.LobbyFocused) || 
                m_fsm.IsInState(HotelSceneFSMDescriptor.State.Painting) || 
                m_fsm.IsInState(HotelSceneFSMDescriptor.State.RoomFocused)) 
            {
                if (!m_iapService.WasStoreJustDismissed() && !m_rushDialogVisible)
                {
                    m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.Back);
                }
            } 
            else if (m_fsm.IsInState(HotelSceneFSMDescriptor.State.Idle)) {
                (m_localDirector as HotelLocalDirector).OnBackButton();
            }
        }

        /// <summary>
        /// Builds names from the room number, e.g. room 5 gives "hotelRoom_5", and an item name
        /// such as "decoration_7". The item type comes from whether the slot in room data still
        /// holds a starting item, so this must run before CompleteRenovation writes the new ID.
        /// </summary>
        private void LogDecorationTransactionEvent(RenovationTarget renovationTarget, int itemId, int cost) {
            var roomNumber = m_focusedRoom.m_roomData.m_roomNumber;
            m_analyticsService.LogParameter("missionName", string.Format("{0}_{1}", "hotelRoom", roomNumber));
            m_analyticsService.LogParameter("locationSource", string.Format("{0}_{1}", "hotelRoom", roomNumber));
            m_analyticsService.LogParameter("impressionTrigger", "click");

            const string transactionName = "use";
            var itemName = string.Empty;
            var itemType = string.Empty;
            if (renovationTarget == RenovationTarget.Paint) {
                itemName = string.Format("{0}_{1}", "paint", itemId);
                itemType = PaintData.IsStartingPaintIndex(m_focusedRoom.m_roomData.m_backgroundID) ? "decorate" : "k_itemTypeRedecorate";
            }
            else {
                itemName = string.Format("{0}_{1}", "decoration", itemId);
                var decorId = 0;
                switch (renovationTarget) {
                    case RenovationTarget.DecorLeft:
                        decorId = m_focusedRoom.m_roomData.m_decorLeft;
                        break;
                    case RenovationTarget.DecorRight:
                        decorId = m_focusedRoom.m_roomData.m_decorRight;
                        break;
                    case RenovationTarget.DecorMiddle:
                        decorId = m_focusedRoom.m_roomData.m_decorMiddle;
                        break;
                }
                itemType = DecorData.IsStartingDecorIndex(decorId) ? "decorate" : "k_itemTypeRedecorate";
            }
            var balance = new Dictionary<string, object> {
                { "virtualCurrencies", new List<object>() {
                    AnalyticsUtils.CreateVirtualCurrencyItem("softcurrency", "GRIND", cost),
                }}
            };
            var payout = new Dictionary<string, object> {
                { "items", new List<object>() {
                    AnalyticsUtils.CreateTransactionItem(itemName, itemType, 1),
                }}
            };
            m_analyticsService.LogTransaction(transactionName, payout, balance, null, "TRADE");
        }

        /// <summary>
        /// Dismisses the rush dialog if one is tracked, unhooks its three events and clears both
        /// tracking fields.
        /// </summary>
        private void ForceRemoveRushDialog() {
            if (!m_rushDialogVisible && m_rushRenovationDialog == null)
                return;
            
            m_rushRenovationDialog.TriggerDismiss();
            m_rushRenovationDialog.OnPurchaseConfirmed -= OnPurchaseRushConfirmed;
            m_rushRenovationDialog.OnWatchAdConfirmed -= OnRushByAdConfirmed;
            m_rushRenovationDialog.OnPurchaseCancelled -= OnPurchaseRushCancelled;
            m_rushDialogVisible = false;
            m_rushRenovationDialog = null;
        }

        // Tutorial Functions
        private void StartTutorialState() {
            // Entering Tutorial subscribes ten tutorial notification handlers, which
            // RemoveObservers takes away on exit. It then focuses the first room and starts the
            // intro camera for the active tutorial index.
            m_notificationService.AddObserver(GothNotifications.k_tutorialHighlightHotelRoomOne, TriggerHighlightRoomOne);
            m_notificationService.AddObserver(GothNotifications.k_tutorialFocusHotelRoomOne, TriggerFocusRoomOne);
            m_notificationService.AddObserver(GothNotifications.k_tutorialRevealDecorateButton, TriggerRevealDecorateButton);
            m_notificationService.AddObserver(GothNotifications.k_tutorialRevealDecorCatalog, TriggerRevealDecorCatalog);
            m_notificationService.AddObserver(GothNotifications.k_tutorialEnableHomeButton, TriggerEnableHomeButton);
            m_notificationService.AddObserver(GothNotifications.k_tutorialRevealDecorateProgress, TriggerRevealDecorateProgress);
            m_notificationService.AddObserver(GothNotifications.k_tutorialEnableRushRenovationButton, TriggerEnableRushRenovationButton);
            m_notificationService.AddObserver(GothNotifications.k_tutorialRevealPaintCatalog, TriggerRevealPaintCatalog);
            m_notificationService.AddObserver(GothNotifications.k_tutorialTriggerFocusHotel, TriggerFocusHotel);
            m_notificationService.AddObserver(GothNotifications.k_tutorialCompletedMetagame, TriggerCompletedTutorial);

            // Takes the first room view of the first floor view. Later tutorial steps and
            // purchases act on this room.
            m_firstRoom = m_view.m_floorViews.GetFirst().m_roomViews.GetFirst();
            m_focusedRoom = m_firstRoom;
            m_uiController.SetIntroUIState();
            
            // Index 1 has its own floor intro, and indices 2 to 6 share a base intro. Both
            // callbacks set m_viewingRenovatingRoom so the countdown in UpdateTutorialState starts
            // only after the camera intro ends.
            if (m_activeTutorialIndex == 1) {
                m_cameraController.TriggerIntroTutorialOne(m_view.m_floorViews.GetFirst(), () => {
                    m_viewingRenovatingRoom = true;
                });
            }
            else if (m_activeTutorialIndex >= 2 && m_activeTutorialIndex <= 6) {
                m_cameraController.TriggerIntroTutorialBase(m_activeTutorialIndex, m_firstRoom, () => {
                    m_viewingRenovatingRoom = true;
                });
            }
            else {
                Debug.LogErrorFormat("Unhandled tutorial index: {0}", m_activeTutorialIndex);
            }
            
            m_cameraController.SetCameraPanActive(false);
        }

        /// <summary>
        /// Refreshes the countdown every frame once the intro has finished. It turns the rush
        /// button on when a renovation's time is up and the camera is still.
        /// </summary>
        private void UpdateTutorialState() {
            if (m_viewingRenovatingRoom) {
                UpdateRoomFocusedState();
                if (m_hotelDataService.RenovationInProgress() && m_hotelDataService.GetRenovationTimeRemaining() <= 0f && !m_cameraController.IsMoving()) {
                    m_uiController.SetRushRenovationActive(true);
                }
            }
        }

        /// <summary>
        /// Restores the main UI and panning and removes the tutorial listeners. The transition out
        /// of Tutorial goes to Idle.
        /// </summary>
        private void ExitTutorialState() {
            m_uiController.SetMainHotelUIState();
            m_cameraController.SetCameraPanActive(true);
            RemoveObservers();
        }

        /// <summary>
        /// The null check allows a call before the services are set. The room click handler is
        /// removed only if TriggerHighlightRoomOne attached it.
        /// </summary>
        private void RemoveObservers() {
            if (m_notificationService != null) {
                m_notificationService.RemoveObserver(TriggerHighlightRoomOne);
                m_notificationService.RemoveObserver(TriggerFocusRoomOne);
                m_notificationService.RemoveObserver(TriggerRevealDecorateButton);
                m_notificationService.RemoveObserver(TriggerRevealDecorCatalog);
                m_notificationService.RemoveObserver(TriggerEnableHomeButton);
                m_notificationService.RemoveObserver(TriggerRevealDecorateProgress);
                m_notificationService.RemoveObserver(TriggerEnableRushRenovationButton);
                m_notificationService.RemoveObserver(TriggerRevealPaintCatalog);
                m_notificationService.RemoveObserver(TriggerFocusHotel);
                m_notificationService.RemoveObserver(TriggerCompletedTutorial);
            }

            if (m_listeningRoomOneClicks) {
                m_firstRoom.OnRoomClicked -= OnTutorialRoomClicked;
            }
        }

        /// <summary>
        /// Highlights the first room and starts forwarding its clicks to the tutorial as
        /// notifications.
        /// </summary>
        private void TriggerHighlightRoomOne(Notification notification) {
            m_uiController.SetRoomVignetteActive(m_firstRoom.transform.position, 0.8f, 0.75f);
            m_firstRoom.OnRoomClicked += OnTutorialRoomClicked;
            m_listeningRoomOneClicks = true;
        }

        private void OnTutorialRoomClicked(HotelRoomView roomView) {
            m_notificationService.PostNotification(GothNotifications.k_tutorialRoomClicked);
        }

        /// <summary>
        /// The focus callback posts a notification that the first room is in view, so the tutorial
        /// can move on.
        /// </summary>
        private void TriggerFocusRoomOne(Notification notification) {
            m_cameraController.FocusOnRoom(m_firstRoom, OnTutorialRoomFocused, HotelCameraController.k_cameraFocusDuration);
        }

        private void OnTutorialRoomFocused() {
            m_notificationService.PostNotification(GothNotifications.k_tutorialRoomOneFocused);
        }

        /// <summary>
        /// Needs "RenovationTarget" in the notification data. If it is missing, it logs an error
        /// and returns without revealing a button.
        /// </summary>
        private void TriggerRevealDecorateButton(Notification notification) {
            if (!notification.m_data.ContainsKey("RenovationTarget")) {
                Debug.LogErrorFormat("Failed to find data for key: {0}", "RenovationTarget");
                return;
            }
            var renovationTarget = notification.m_data["RenovationTarget"].AsEnum<RenovationTarget>();
            m_uiController.TutorialRevealRenovationButton(renovationTarget);
        }

        /// <summary>
        /// Needs both keys. It stores the slot and the catalogue index so a cancelled purchase can
        /// reopen the same entry.
        /// </summary>
        private void TriggerRevealDecorCatalog(Notification notification) {
            if (!notification.m_data.ContainsKey("RenovationTarget")) {
                Debug.LogErrorFormat("Failed to find data for key: {0}", "RenovationTarget");
                return;
            }
            if (!notification.m_data.ContainsKey("TargetDecorIndex")) {
                Debug.LogErrorFormat("Failed to find data for key: {0}", "TargetDecorIndex");
                return;
            }
            m_renovationTarget = notification.m_data["RenovationTarget"].AsEnum<RenovationTarget>();
            m_tutorialDecorIndex = notification.m_data["TargetDecorIndex"].AsInt();
            m_uiController.TutorialRevealDecorCatalog(m_renovationTarget, m_tutorialDecorIndex);
        }

        private void TriggerEnableHomeButton(Notification notification) {
            m_uiController.TutorialSetHomeButtonState(true);
        }

        private void TriggerRevealDecorateProgress(Notification notification) {
            m_uiController.TriggerRevealDecorateProgress();
        }

        private void TriggerEnableRushRenovationButton(Notification notification) {
            m_uiController.TriggerEnableRushRenovationButton();
        }
        
        private void TriggerRevealPaintCatalog(Notification notification) {
            m_uiController.TutorialRevealPaintCatalog();
        }

        /// <summary>
        /// Zooms out with a callback that tells the tutorial when the hotel view is reached, and
        /// fades out the room vignette.
        /// </summary>
        private void TriggerFocusHotel(Notification notification) {
            m_cameraController.FocusOnHotel(false, () => {
                m_notificationService.PostNotification(GothNotifications.k_tutorialFocusedHotel);
            });
            m_uiController.SetRoomVignetteInactive(0.8f);
        }
        
        /// <summary>
        /// Clears the tutorial highlights and fires CompleteTutorial, the only action listed from
        /// Tutorial, which leads to Idle through ExitTutorialState.
        /// </summary>
        private void TriggerCompletedTutorial(Notification notification) {
            m_uiController.TutorialClearHighlighting();
            m_fsm.ExecuteAction(HotelSceneFSMDescriptor.Action.CompleteTutorial);
        }
    }
}
