/*
 * Owns the game's dialogs: it builds one instance of each cached dialog, shows them through the
 * base DialogService queues, and turns a shared background overlay on and off as dialogs open and
 * close. Before any push it needs OnCompleteInitialisation, InitialiseAudio (every push plays a
 * sound) and CreateDialogObjects (Push methods use the cached instances). Each Push method sets
 * m_holdOverlay and m_useOverlay, which OnDialogPushed and OnDialogDismissed then read. A
 * dialog-sequence notification queues character lines, shown one per click until a finished
 * notification is posted.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using UnityEngine;

namespace Goth
{
    public sealed class GothDialogService : DialogService
    {
        // Events
        public event System.Action OnDialogOpened;
        /// <summary>
        /// Raised when the last open dialog closes and the overlay is hidden; not raised while the
        /// overlay is held, nor when TriggerClearDialogOverlay hides it.
        /// </summary>
        public event System.Action OnAllDialogsClosed;

        /// <summary>
        /// The canvas and background are loaded by resource path, while the dialog names below are
        /// handed to DialogFactory.CreateDialog.
        /// </summary>
        private const string k_prefabPathDialogCanvas = "Prefabs/Dialogs/DialogCanvas";
        private const string k_prefabPathDialogBackground = "Prefabs/Dialogs/DialogBackground";

        /// <summary>
        /// Unlike the others, a loading dialog is created anew on every PushLoadingDialog call and
        /// not cached.
        /// </summary>
        private const string k_prefabPathLoadingDialog = "LoadingDialog";

        private const string k_prefabPathPurchaseConfirmation = "PurchaseConfirmationDialog";
        private const string k_prefabPathSingleButton = "SingleButtonDialog";
        private const string k_prefabPathLootBox = "LootBoxDialog";
        private const string k_prefabPathOutOfEnergy = "OutOfEnergyDialog";
        private const string k_prefabPathCharacterDialog = "CharacterDialog";
        private const string k_prefabPathToolTipDialog = "ToolTipDialog";
        private const string k_prefabPathWrongCharacter = "WrongCharacterDialog";
        private const string k_prefabPathSettingsDialog = "SettingsDialog";
        private const string k_prefabPathQuitLevel = "QuitLevelDialog";
        private const string k_prefabPathRateUs = "RateUsDialog";
        private const string k_prefabPathCannotAfford = "CannotAffordDialog";
        private const string k_prefabPathGdprConsent = "GdprConsentDialog";
        private const string k_prefabPathPrivacySettings = "PrivacySettingsDialog";
        private const string k_prefabPathForgetMe = "ForgetMeDialog";
        private const string k_prefabPathForgetMeRequestSent = "ForgetMeRequestSentDialog";
        private const string k_prefabPathCharacterInfo = "CharacterInfoDialog";
        private const string k_prefabPathSpecialOffer = "SpecialOfferDialog";

        /// <summary>
        /// Null until InitialiseAudio runs; OnDialogPushed and the sequence handler use it without
        /// a null check, so audio setup must come before any push.
        /// </summary>
        private GothAudioService m_audioService = null;

        private NotificationService m_notificationService = null;

        private DialogFactory m_dialogFactory = null;

        private DialogSequenceDataLoader m_dialogDataLoader = null;

        /// <summary>
        /// Guards CreateDialogObjects so that a second call keeps the existing instances.
        /// </summary>
        private bool m_createdDialogs = false;

        /// <summary>
        /// Lines of the running dialog sequence still to be shown; a new sequence is appended
        /// behind any lines already waiting.
        /// </summary>
        private Queue<DialogData> m_dialogSequenceQueue = new Queue<DialogData>();

        /// <summary>
        /// Shared background shown behind dialogs; created once and kept across scene loads.
        /// </summary>
        private GameObject m_objectBackground = null;

        private PurchaseConfirmationDialog m_dialogPurchaseConfirmation = null;
        private SingleButtonDialog m_dialogSingleButton = null;
        private LootBoxDialog m_dialogLootBox = null;
        private OutOfEnergyDialog m_dialogOutOfEnergy = null;
        private CharacterDialog m_dialogCharacter = null;
        private ToolTipDialog m_dialogToolTip = null;
        private WrongCharacterDialog m_dialogWrongCharacter = null;
        private SettingsDialog m_dialogSettings = null;
        private QuitLevelDialog m_dialogQuitLevel = null;
        private RateUsDialog m_dialogRateUs = null;
        private CannotAffordDialog m_dialogCannotAfford = null;
        private GdprConsentDialog m_dialogGdprConsent = null;
        private PrivacySettingsDialog m_dialogPrivacySettings = null;
        private ForgetMeDialog m_dialogForgetMe = null;
        private ForgetMeRequestSentDialog m_dialogForgetMeRequestSent = null;
        private CharacterInfoDialog m_dialogCharacterInfo = null;
        private SpecialOfferDialog m_dialogSpecialOffer = null;

        /// <summary>
        /// Only the loot box dialog's dismissal runs this, and each loot box push sets it.
        /// </summary>
        private Action m_onDismiss = null;

        /// <summary>
        /// When true, closing the last dialog leaves the background up; a sequence notification can
        /// set it, and any Push method or TriggerClearDialogOverlay clears it.
        /// </summary>
        private bool m_holdOverlay = false;
        /// <summary>
        /// When false, the first dialog pushed does not show the background; only the tool tip push
        /// and a sequence notification set it false.
        /// </summary>
        private bool m_useOverlay = true;

        public bool IsOverlayActive()
        {
            // Requires OnCompleteInitialisation to have created the background.
            return m_objectBackground.activeSelf;
        }

        public override void OnCompleteInitialisation()
        {
            m_dialogFactory = GlobalDirector.Factory<DialogFactory>();

            m_objectBackground = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathDialogBackground);
            UnityEngine.Object.DontDestroyOnLoad(m_objectBackground);
            // Starts hidden; OnDialogPushed shows it with the first dialog.
            m_objectBackground.SetActive(false);

            // The as-cast yields null if the registered loader is of another type.
            m_dialogDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<DialogSequenceData>() as DialogSequenceDataLoader;

            m_notificationService = GlobalDirector.Service<NotificationService>();

            // Dialog sequences start and overlays clear only through these two notifications.
            m_notificationService.AddObserver(GothNotifications.k_dialogSequenceStart, TriggerDialogSequence);
            m_notificationService.AddObserver(GothNotifications.k_clearDialogOverlay, TriggerClearDialogOverlay);
        }

        public override void OnUnregister()
        {
            m_notificationService.RemoveObserver(TriggerDialogSequence);
            m_notificationService.RemoveObserver(TriggerClearDialogOverlay);

            // The null check covers a service unregistered before InitialiseAudio ran.
            if (m_audioService != null)
            {
                m_audioService.UnloadAudioBank("Dialog");
                m_audioService = null;
            }
        }

        protected override void CreateCanvas()
        {
            m_dialogCanvasObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathDialogCanvas);
            UnityEngine.Object.DontDestroyOnLoad(m_dialogCanvasObject);
        }

        protected override void OnDialogPushed(DialogView dialogView)
		{
			// The count covers both queues; a count of one is read as this being the only open
			// dialog, so the background and OnDialogOpened come with the first dialog of a stack
			// and not with later ones.
			int dialogCount = GetNumberDialogsInQueue() + GetNumberDialogsInPriorityQueue();
			if (dialogCount == 1 && m_useOverlay)
			{
				m_objectBackground.SetActive(true);
                OnDialogOpened.SafeInvoke();
            }

			// Plays for every push, including each line of a sequence.
			m_audioService.Play2DSound("UIPanelOpen");
		}

        protected override void OnDialogDismissed(DialogView dialogView)
        {
            // Only the loot box dialog runs the callback that its latest push stored.
            if (dialogView == m_dialogLootBox)
            {
                m_onDismiss.SafeInvoke();
            }

            int dialogCount = GetNumberDialogsInQueue() + GetNumberDialogsInPriorityQueue();
            // Example: with HoldOverlay set by a sequence, closing its last line gives a count of
            // zero, yet the background stays until a Push method or the clear-overlay notification
            // resets the flag.
            if (dialogCount == 0 && !m_holdOverlay)
            {
                m_objectBackground.SetActive(false);
                OnAllDialogsClosed.SafeInvoke();
            }
        }

        public void InitialiseAudio()
        {
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            m_audioService.LoadAudioBank("Dialog");
        }

        public void CreateDialogObjects()
        {
            if (!m_createdDialogs)
            {
                // Each cached dialog is built once here; the ones that need it are initialised,
                // and the character dialog's click is wired to OnDialogSequenceClicked to advance
                // sequences.
                m_createdDialogs = true;

                LocalisationService localisationService = GlobalDirector.Service<LocalisationService>();

                m_dialogPurchaseConfirmation = m_dialogFactory.CreateDialog(k_prefabPathPurchaseConfirmation) as PurchaseConfirmationDialog;
                m_dialogPurchaseConfirmation.Initialise();

                m_dialogSingleButton = m_dialogFactory.CreateDialog(k_prefabPathSingleButton) as SingleButtonDialog;

                m_dialogLootBox = m_dialogFactory.CreateDialog(k_prefabPathLootBox) as LootBoxDialog;

                m_dialogOutOfEnergy = m_dialogFactory.CreateDialog(k_prefabPathOutOfEnergy) as OutOfEnergyDialog;
                m_dialogOutOfEnergy.Initialise();

                m_dialogCharacter = m_dialogFactory.CreateDialog(k_prefabPathCharacterDialog) as CharacterDialog;
                m_dialogCharacter.Initialise(localisationService);
                m_dialogCharacter.OnDialogClicked += OnDialogSequenceClicked;

                m_dialogToolTip = m_dialogFactory.CreateDialog(k_prefabPathToolTipDialog) as ToolTipDialog;

                m_dialogWrongCharacter = m_dialogFactory.CreateDialog(k_prefabPathWrongCharacter) as WrongCharacterDialog;

                m_dialogSettings = m_dialogFactory.CreateDialog(k_prefabPathSettingsDialog) as SettingsDialog;
                m_dialogSettings.Initialise();

                m_dialogQuitLevel = m_dialogFactory.CreateDialog(k_prefabPathQuitLevel) as QuitLevelDialog;

                m_dialogRateUs = m_dialogFactory.CreateDialog(k_prefabPathRateUs) as RateUsDialog;
                m_dialogRateUs.Initialise();

                m_dialogCannotAfford = m_dialogFactory.CreateDialog(k_prefabPathCannotAfford) as CannotAffordDialog;

                m_dialogGdprConsent = m_dialogFactory.CreateDialog(k_prefabPathGdprConsent) as GdprConsentDialog;

                m_dialogPrivacySettings = m_dialogFactory.CreateDialog(k_prefabPathPrivacySettings) as PrivacySettingsDialog;

                m_dialogForgetMe = m_dialogFactory.CreateDialog(k_prefabPathForgetMe) as ForgetMeDialog;

                m_dialogForgetMeRequestSent = m_dialogFactory.CreateDialog(k_prefabPathForgetMeRequestSent) as ForgetMeRequestSentDialog;

                m_dialogCharacterInfo = m_dialogFactory.CreateDialog(k_prefabPathCharacterInfo) as CharacterInfoDialog;

                m_dialogSpecialOffer = m_dialogFactory.CreateDialog(k_prefabPathSpecialOffer) as SpecialOfferDialog;
            }
        }

        /// <summary>
        /// Pushes a purchase confirmation dialog onto the stack
        /// </summary>
        public PurchaseConfirmationDialog PushPurchaseConfirmationDialog(IAPType iapType, IAPType currencyItem, int currencyCost)
        {
            // Every Push method resets the overlay flags this way, dropping any hold left by a
            // sequence.
            m_holdOverlay = false;
            m_useOverlay = true;

            m_dialogPurchaseConfirmation.Refresh(iapType, currencyItem, currencyCost);
            // Refresh runs before the push, so the dialog shows the new values when it appears.
            PushPriorityDialog(m_dialogPurchaseConfirmation);
            return m_dialogPurchaseConfirmation;
        }

        /// <summary>
        /// Pushes a single button dialog onto the stack
        /// </summary>
        public SingleButtonDialog PushSingleButtonDialog(string titleMessage, string bodyMessage, System.Action confirmAction = null, System.Action dismissAction = null)
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            m_dialogSingleButton.Refresh(titleMessage, bodyMessage, confirmAction, dismissAction);
            PushPriorityDialog(m_dialogSingleButton);
            return m_dialogSingleButton;
        }

        public void PushLootBoxDialog(LootBoxData data, LootBoxContentsData rewardItem, Action onDismiss = null)
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            // Overwritten on every loot box push, so an omitted callback clears the previous one.
            m_onDismiss = onDismiss;
            m_dialogLootBox.Initialise(data, rewardItem);
            PushPriorityDialog(m_dialogLootBox);
        }

        /// <summary>
        /// Pushes the out of energy dialog onto the stack
        /// </summary>
        public OutOfEnergyDialog PushOutOfEnergyDialog()
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            PushPriorityDialog(m_dialogOutOfEnergy);
            // Here the refresh follows the push, unlike most other Push methods.
            m_dialogOutOfEnergy.Refresh();
            return m_dialogOutOfEnergy;
        }

        /// <summary>
        /// Pushes the wrong character dialog onto the stack
        /// </summary>
        public WrongCharacterDialog PushWrongCharacterDialog(PlayerType requiredPlayer)
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            m_dialogWrongCharacter.Refresh(requiredPlayer);
            PushPriorityDialog(m_dialogWrongCharacter);
            return m_dialogWrongCharacter;
        }

        /// <summary>
        /// Shows the loading dialog
        /// </summary>
        public LoadingDialog PushLoadingDialog()
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            // A new instance per call, returned to the caller, since its spinning only stops when
            // it is dismissed.
            LoadingDialog dialog = m_dialogFactory.CreateDialog(k_prefabPathLoadingDialog) as LoadingDialog;
            PushPriorityDialog(dialog);
            return dialog;
        }

        /// <summary>
        /// Shows the settings dialog
        /// </summary>
        public void PushSettingsDialog()
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            m_dialogSettings.Refresh();
            PushPriorityDialog(m_dialogSettings);
        }

        /// <summary>
        /// Pushes the QuitLevelDialog onto the stack
        /// </summary>
        public QuitLevelDialog PushQuitLevelDialog()
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            PushPriorityDialog(m_dialogQuitLevel);
            return m_dialogQuitLevel;
        }

        /// <summary>
        /// Pushes the RateUsDialog onto the stack
        /// </summary>
        public RateUsDialog PushRateUsDialog()
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            PushPriorityDialog(m_dialogRateUs);
            return m_dialogRateUs;
        }

        /// <summary>
        /// Pushes the CannotAffordDialog onto the stack
        /// </summary>
        public CannotAffordDialog PushCannotAffordDialog()
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            PushPriorityDialog(m_dialogCannotAfford);
            return m_dialogCannotAfford;
        }

        /// <summary>
        /// Pushes the GdprConsentDialog onto the stack
        /// </summary>
        public GdprConsentDialog PushGdprConsentDialog()
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            PushPriorityDialog(m_dialogGdprConsent);
            return m_dialogGdprConsent;
        }

        /// <summary>
        /// Pushes the PrivacySettingsDialog onto the stack
        /// </summary>
        public PrivacySettingsDialog PushPrivacySettingsDialog()
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            PushPriorityDialog(m_dialogPrivacySettings);
            return m_dialogPrivacySettings;
        }

        /// <summary>
        /// Pushes the ForgetMeDialog onto the stack
        /// </summary>
        public ForgetMeDialog PushForgetMeDialog()
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            PushPriorityDialog(m_dialogForgetMe);
            return m_dialogForgetMe;
        }

        /// <summary>
        /// Pushes the ForgetMeRequestSentDialog onto the stack
        /// </summary>
        public ForgetMeRequestSentDialog PushForgetMeRequestSentDialog()
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            PushPriorityDialog(m_dialogForgetMeRequestSent);
            return m_dialogForgetMeRequestSent;
        }

        // This solution is to simply store the content, and re-apply it when the dialog is pushed.
        // Viable if character info dialog can only write to one scroll pre-defined view;
        public CharacterInfoDialog PushCharacterInfoDialog(string dialogTitle, string skillsBody, string abboutBody)
        {
            m_holdOverlay = false;
            m_useOverlay = true;
            // Formatting runs before the push so the scroll size is computed for the new text.
            m_dialogCharacterInfo.FormatCharacterInfoText(dialogTitle, skillsBody, abboutBody);
            PushPriorityDialog(m_dialogCharacterInfo);
            return m_dialogCharacterInfo;
        }

        /// <summary>
        /// Pushes the SpecialOfferDialog onto the stack
        /// </summary>
        public SpecialOfferDialog PushSpecialOfferDialog(LevelSelectUIView levelSelectUI = null, bool isForLootboxStore = false)
        {
            m_holdOverlay = false;
            m_useOverlay = true;

            // Without a level select view, the values from the previous push stay on the dialog,
            // including the loot box store flag.
            if (levelSelectUI != null)
            {
                m_dialogSpecialOffer.m_levelSelectUI = levelSelectUI;
                m_dialogSpecialOffer.m_isForLootboxStore = isForLootboxStore;
            }

            PushPriorityDialog(m_dialogSpecialOffer);
            return m_dialogSpecialOffer;
        }

		public ToolTipDialog PushToolTipDialog(ToolTip toolTip)
        {
            m_holdOverlay = false;
			// Tool tips leave the background off; if one is the first dialog open, OnDialogPushed
			// skips both the overlay and OnDialogOpened.
			m_useOverlay = false;
			PushDialog(m_dialogToolTip, false);

            // setup the message for this tool tip
			m_dialogToolTip.SetupToolTipDialog(toolTip);

            return m_dialogToolTip;
		}

        /// <summary>
        /// Hides the tool tip if visible
        /// </summary>
        public void DismissToolTipDialog()
        {
            // Dismissing only when visible keeps a hidden tool tip from being dismissed again.
            if (m_dialogToolTip.IsVisible)
            {
                DismissDialog(m_dialogToolTip);
            }
        }

        /// <summary>
        /// Triggered when a dialog sequence begins
        /// </summary>
        private void TriggerDialogSequence(Notification notification)
        {
			// Without a sequence id it logs and returns before touching the overlay flags.
			if (!notification.m_data.ContainsKey("DialogSequence"))
			{
				Debug.LogErrorFormat("Failed to get dialog ID");
				return;
			}

            // Both flags fall back to their defaults when the notification omits them: hold off,
            // overlay on.
            m_holdOverlay = false;
            if (notification.m_data.ContainsKey("HoldOverlay"))
            {
                m_holdOverlay = JsonWrapper.AsBool(notification.m_data["HoldOverlay"]);
            }

            m_useOverlay = true;
            if (notification.m_data.ContainsKey("UseOverlay"))
            {
				m_useOverlay = JsonWrapper.AsBool(notification.m_data["UseOverlay"]);
			}

			// A value that is not a string gives a null id.
			string id = notification.m_data["DialogSequence"] as string;

			DialogSequenceData data = m_dialogDataLoader.GetItem(id);
			// If no sequence is found nothing is pushed, though the overlay flags above have
			// already changed.
			if (data != null)
			{
                // Every line of the sequence is queued; the first is shown now and each click
                // shows the next.
                data.m_data.ForEach(m_dialogSequenceQueue.Enqueue);

                // push the first one onto the dialog stack
                DialogData firstData = m_dialogSequenceQueue.Dequeue();
                // The character dialog is reused for every line: it is pushed again and then
                // refreshed with that line's data.
                PushDialog(m_dialogCharacter, true);
                m_dialogCharacter.Refresh(firstData);
			}
        }

        /// <summary>
        /// Triggered when an overlay needs to be brought in front of the textbox
        /// </summary>
        private void TriggerClearDialogOverlay(Notification notification)
        {
            // Clears the hold and hides the background only when no dialog is open; unlike
            // OnDialogDismissed, it does not raise OnAllDialogsClosed.
            m_holdOverlay = false;
			int dialogCount = GetNumberDialogsInQueue() + GetNumberDialogsInPriorityQueue();
			if (dialogCount == 0)
				m_objectBackground.SetActive(false);
		}

		private void OnDialogSequenceClicked(CharacterDialog dialog)
        {
			// close the textbox
			dialog.TriggerDismiss();

			// check to see if we have any more to display
			if (m_dialogSequenceQueue.Count == 0)
			{
				// play the end dialog sound
                m_audioService.Play2DSound("DialogConcludes");

                // we have finished the dialog
                m_notificationService.PostNotification(GothNotifications.k_dialogSequenceFinished);
            }
            else
            {
                // open the next textbox
                DialogData nextData = m_dialogSequenceQueue.Dequeue();
                // The same instance that was just dismissed, pushed again for the next line.
                PushDialog(m_dialogCharacter, true);
                m_dialogCharacter.Refresh(nextData);

                m_audioService.Play2DSound("DialogContinueText");
            }
        }
    }
}
