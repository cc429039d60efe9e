/*
 * Asks the player for personalised-ads consent and passes the answer to the PsdkService singleton.
 * Accept and reject each play a sound, close the dialog through the base dismissal, then report
 * the choice; links inside the texts are resolved from the mouse position by GetHyperlinkId.
 * TriggerDismiss is overridden to do nothing, so the back button, which reaches TriggerDismiss
 * through GothDialogView, cannot close it, and only an explicit answer does.
 */
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
	/// <summary>
	/// View for the GothDialog_GdprConsent.
	/// </summary>
	public sealed class GdprConsentDialog : GothDialogView
    {
        [SerializeField] private TMP_Text[] m_texts = null;

        /// <summary>
		/// Triggered when the player presses accepts (Agree & Continue)
		/// </summary>
		public void OnAcceptClicked()
        {
			m_audioService.Play2DSound("ButtonSelect_Positive");
            // Calls base.TriggerDismiss directly because this class's own override is empty.
            base.TriggerDismiss();
            MonoSingleton<PsdkService>.Instance.AcceptPersonalizedAds();
        }
        
		/// <summary>
		/// Triggered when the player rejects permission (No Thanks)
		/// </summary>
		public void OnRejectClicked()
        {
			m_audioService.Play2DSound("ButtonSelect_Negative");
            base.TriggerDismiss();
            MonoSingleton<PsdkService>.Instance.RejectPersonalizedAds();
        }

        public void OnPointerClick()
        {
            string key = GetHyperlinkId();

            // A null key, meaning no link was hit, or an unknown id matches no case and does
            // nothing; the two information links leave the dialog open.
            switch(key)
            {
                case "learn_more":
                    m_audioService.Play2DSound("ButtonSelect_Positive");
                    Application.OpenURL("https://publisher.example/partners");
                    break;

                case "data_usage":
                    m_audioService.Play2DSound("ButtonSelect_Positive");
                    Application.OpenURL("https://publisher.example/privacy");
                    break;

                case "no_thanks":
                    // Rejecting from a link behaves exactly like the No Thanks button.
                    OnRejectClicked();
                    break;
            }
        }

        private string GetHyperlinkId()
        {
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
                // The texts stop catching pointer events; link hits are found from the mouse
                // position instead.
                text.raycastTarget = false;
            }
        }

        /// <summary>
        /// Bypass normal flow
        /// </summary>
        public override void TriggerDismiss() {}
    }
}
