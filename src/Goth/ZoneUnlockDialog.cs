/*
 * Announces a zone unlock with a title, a body and a zone picture, and runs an optional confirm
 * action. Confirm, and the back button while revealed, invoke the action, clear it, and dismiss
 * with the positive sound. IsPushed reports whether the dialog is between presenting and
 * dismissing.
 */
using System;

using CoreFramework;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    public sealed class ZoneUnlockDialog : GothDialogView
    {
        #region inspector data

        [SerializeField]
        private TextMeshProUGUI m_textTitle;

        [SerializeField]
        private TextMeshProUGUI m_textBody;

        [SerializeField]
        private Image m_zoneImage;

        /// <summary>
        /// Indexed by zone number; numbers past the end use m_defaultZoneSprite, e.g. with 3
        /// sprites zone 3 gets the default.
        /// </summary>
        [SerializeField]
        private Sprite[] m_zoneSprites;

        [SerializeField]
        private Sprite m_defaultZoneSprite;

        #endregion

        #region private data

        private System.Action m_confirmAction;
        private bool m_pushed;

        #endregion

        #region Unity lifecycle

        protected override void Awake()
        {
            base.Awake();
            var font = CoreFramework.GlobalDirector.Service<LanguageService>().GetCyrillicFont();

            if (font != null)
            {
                m_textTitle.font = font;
                m_textBody.font = font;
            }
        }

        #endregion

        #region public methods

        public void Refresh(string titleMessage, string bodyMessage, int zoneNumber, System.Action confirmAction = null)
        {
            m_textTitle.text = titleMessage;
            m_textBody.text = bodyMessage;
            m_confirmAction = confirmAction;

            // Only the upper bound is checked, so a negative zoneNumber throws
            // IndexOutOfRangeException.
            if (zoneNumber < m_zoneSprites.Length)
            {
                m_zoneImage.sprite = m_zoneSprites[zoneNumber];
            }
            else
            {
                m_zoneImage.sprite = m_defaultZoneSprite;
            }
        }

        public bool IsPushed()
        {
            return m_pushed;
        }

        /// <summary>
        /// The action is cleared before dismissing, so a second Confirm does not run it again.
        /// </summary>
        public void Confirm()
        {
            m_confirmAction.SafeInvoke();
            m_confirmAction = null;
            TriggerDismiss();
        }

        #endregion

        #region Protected GothDialogView

        protected override void OnPresenting()
        {
            m_pushed = true;
        }

        protected override void OnDismissing()
        {
            m_pushed = false;
        }

        public override void TriggerDismiss()
        {
            base.TriggerDismiss();
            m_audioService.Play2DSound("ButtonSelect_Positive");
        }

        /// <summary>
        /// Back acts as confirm, so the confirm action runs instead of being skipped.
        /// </summary>
        protected override void OnBackButtonPressed()
        {
            if (IsRevealed())
            {
                Confirm();
            }
        }

        #endregion
    }
}
