/*
 * Confirms that a forget-me request was sent. TriggerDismiss is overridden to add the negative
 * sound for back-button closes, so the OK and click handlers call the base dismissal directly and
 * play only the positive sound. A click anywhere closes the dialog and also checks the texts for a
 * link under the pointer, opening a mail link for the support one.
 */
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
	/// <summary>
	/// View for the GothDialog_ForgetMeRequestSent.
	/// </summary>
	public sealed class ForgetMeRequestSentDialog : GothDialogView
    {
        [SerializeField] private TMP_Text[] m_texts = null;

        /// <summary>
        /// Triggered when the player presses OK
        /// </summary>
        public void TriggerOk()
        {
			m_audioService.Play2DSound("ButtonSelect_Positive");
            base.TriggerDismiss();
        }
        
		/// <summary>
		/// Triggered when the player back selects this dialog
		/// </summary>
		public override void TriggerDismiss()
        {
			m_audioService.Play2DSound("ButtonSelect_Negative");
			base.TriggerDismiss();
		}

        public void OnPointerClicked()
        {
            m_audioService.Play2DSound("ButtonSelect_Positive");
            // Any click closes the dialog, whether or not it hit a link.
            base.TriggerDismiss();

            string key = GetHyperlinkId();

            if ("support" == key)
            {
                Application.OpenURL("mailto:" + "support@publisher.example");
            }
        }

        private string GetHyperlinkId()
        {
            // Returns the id of the first link under the mouse across the texts, or null when none
            // is hit.
            for (int i = 0; i < m_texts.Length; i++)
            {
                var text = m_texts[i];
                int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, null);

                if (linkIndex != -1)
                {
                    TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];
                    string linkId = linkInfo.GetLinkID();
                    return linkId;
                }
            }
            return null;
        }

        protected override void Awake()
        {
            base.Awake();
            foreach (var text in m_texts)
            {
                // Keeps the texts from catching pointer events themselves; links are found
                // geometrically by GetHyperlinkId instead.
                text.raycastTarget = false;
            }
        }
    }
}
