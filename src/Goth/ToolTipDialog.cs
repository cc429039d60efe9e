/*
 * Shows a tooltip from a ToolTip description, building rich text from a localised title and body
 * and loading its icon from Resources. IsVisible turns true only when the dialog service reports
 * this dialog being pushed, and false on dismissal; back presses are ignored while it is false.
 * The tooltip dismisses itself when a different dialog is pushed, when pause is clicked, or when
 * the player-killed notification arrives. Auto-dismiss starts only if the dialog is already
 * visible when SetupToolTipDialog runs.
 */
using System;
using System.Collections;
using System.Text;

using CoreFramework;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    public sealed class ToolTipDialog : DialogView
    {
        #region public data

        /// <summary>
        /// Set true in OnDialogPushed and false in Dismissing; it gates back-button handling and
        /// auto-dismiss.
        /// </summary>
        public bool IsVisible;

        #endregion

        #region private data

        /// <summary>
        /// Callback from the most recent ToolTip set up; invoked after a back-button dismissal.
        /// </summary>
        private Action _onToolTipDismissed;
        private LocalisationService m_localisationService;
        private NotificationService m_notificationService;
        private StringBuilder m_stringBuilder;
        private BackButtonService m_backButtonService;
        private float autoDismissDelay = 4.0f;
        /// <summary>
        /// Folder inside Resources that iconName is appended to, e.g.
        /// "ToolTipSprites/defaultToolTipIcon".
        /// </summary>
        readonly string toolTipIconPath = "ToolTipSprites/";

        #endregion

        #region inspector data

        #endregion

        #region Unity lifecycle
        [SerializeField]
        private TextMeshProUGUI m_text;

        [SerializeField]
        private Image m_icon;

        #endregion


        #region Unity lifecycle

        /// <summary>
        /// The back-button subscription is made here, before Initialise, and removed in OnDestroy.
        /// </summary>
        void Awake()
        {
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_backButtonService = GlobalDirector.Service<BackButtonService>();

            m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;

            var font = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

            if (font != null)
            {
                m_text.font = font;
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Subscribes to dialog pushes, pause clicks and the player-killed notification after
        /// base.Initialise; OnDestroy removes each one, checking gm for null first.
        /// </summary>
        public override void Initialise(DialogService dialogService)
        {
            base.Initialise(dialogService);

            gm.DialogPushedEvent += OnDialogPushed;
            PauseScreenView.OnPauseClicked += OnPauseClicked;
            m_notificationService.AddObserver(GothNotifications.k_playerKilled, OnDeathScreenShown);
       }

        void OnDestroy()
        {
            if (gm != null)
            {
                gm.DialogPushedEvent -= OnDialogPushed;
            }
            PauseScreenView.OnPauseClicked -= OnPauseClicked;
            m_notificationService.RemoveObserver(GothNotifications.k_playerKilled, OnDeathScreenShown);
            m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
        }

        #endregion

        #region private methods

        protected override IEnumerator Presenting()
        {
            yield return null;
        }

        protected override IEnumerator Dismissing()
        {
            IsVisible = false;
            yield return null;
        }

        private void OnBackButtonPressed()
        {
            if (!IsVisible)
            {
                return;
            }
            gm.DismissDialog(this);
            _onToolTipDismissed?.Invoke();
        }

        /// <summary>
        /// Closes the tooltip when a different dialog is pushed; only its own push marks it
        /// visible.
        /// </summary>
        private void OnDialogPushed(DialogView dialogView)
        {
            //used as a fail safe
            if (dialogView != this)
            {
                gm.DismissDialog(this);
            }
            else
            {
                IsVisible = true;
            }
        }

        private void OnPauseClicked()
        {
            gm.DismissDialog(this);
        }

        private void OnDeathScreenShown(Notification notification)
        {
            gm.DismissDialog(this);
        }

        #endregion




        #region ToolTipDialog

        public void SetupToolTipDialog(ToolTip toolTip)
        {
            m_stringBuilder = new StringBuilder();

            _onToolTipDismissed = toolTip.onToolTipDismissed;

            // A title of "" skips the heading line; any other value is looked up in the "Dialog"
            // localisation table.
            if(toolTip.title != string.Empty)
            {

                m_stringBuilder.Append("<b><size=\"60\"><align=\"left\">" + m_localisationService.GetLocalisedText("Dialog", toolTip.title) + "</align></size></b>");
                m_stringBuilder.Append("\n");

            }

            // The localised body is a format string whose {0} is replaced by bodyParm, e.g.
            // "Collect {0} coins" with "5" gives "Collect 5 coins"; a placeholder such as {1}
            // makes string.Format throw.
            m_stringBuilder.Append("<align=\"left\">"+ string.Format(m_localisationService.GetLocalisedText("Dialog", toolTip.body), toolTip.bodyParm) +"</align>");
            m_stringBuilder.Append("\n\n");
            m_text.text = m_stringBuilder.ToString();
            // Resources.Load returns null when no sprite exists at that path, leaving the icon
            // empty.
            m_icon.sprite = Resources.Load<Sprite>(toolTipIconPath + toolTip.iconName);

            // Because IsVisible is set by the pushed event, a setup made before the dialog is
            // pushed never starts auto-dismiss.
            if (IsVisible && toolTip.autoDismiss)
            {
                StartCoroutine(AutoDismiss(toolTip.onToolTipDismissed, toolTip.autoDismissDelay));
            }
        }

        /// <summary>
        /// Dismisses after the delay and invokes the callback passed in rather than
        /// _onToolTipDismissed, so a later setup does not change what this run calls; it does not
        /// recheck IsVisible.
        /// </summary>
        IEnumerator AutoDismiss(Action onToolTipDismissed, float delay)
        {
            yield return new WaitForSeconds(delay);
            gm.DismissDialog(this);
            onToolTipDismissed?.Invoke();
        }

        #endregion
    }
}
