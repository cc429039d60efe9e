/*
 * Shows a character's title and a scrolling body built from two localised sections, skills then
 * bio, and sizes the scroll content to fit. GothDialogService fills it through
 * FormatCharacterInfoText before pushing it; that method builds rich text, assigns it, then calls
 * UpdateScrollRectSize, which reads the text's preferred height. The select and close triggers
 * raise their event and then dismiss the dialog.
 */
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    /// <summary>
    /// View for the GothDialog_CharacterInfo.
    /// </summary>
    public sealed class CharacterInfoDialog : GothDialogView
    {
        // public delegate
        public delegate void CharacterInfoDelegate(CharacterInfoDialog dialog);

        // events
        public event CharacterInfoDelegate OnTriggerSelect;
        public event CharacterInfoDelegate OnTriggerClose;

        // serialize fields
        [SerializeField] private RectTransform m_containerRectTransform = null;
        [SerializeField] private TextMeshProUGUI m_text = null;
        [SerializeField] private TextMeshProUGUI m_dialogTitle = null;
        [SerializeField] private ScrollRect m_scrollRect = null;

        public System.Text.StringBuilder m_stringBuilder = null;
        private LocalisationService m_localisationService = null;

        protected override void Awake()
        {
            // Cached here because FormatCharacterInfoText looks up both headings and both bodies
            // through it; formatting before Awake has run would find it null.
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            base.Awake();
        }

        private void UpdateScrollRectSize()
        {
            RectTransform containerParent = (m_containerRectTransform.parent as RectTransform);
            // With the parent's pivot centred, rect.y is minus half its height, so doubling its
            // absolute value gives the full height: a parent 800 high has rect.y -400 and gives
            // 800.
            float parentHeight = Mathf.Abs(containerParent.rect.y) * 2.0f;

            // Takes the larger of text height and viewport height: text 1200 in an 800 viewport
            // gives 1200 and scrolls, while text 300 gives 800, so the content never gets shorter
            // than the viewport.
            float scrollContainerSize = m_text.preferredHeight > parentHeight ? m_text.preferredHeight : parentHeight;

            Vector2 minOffset = m_containerRectTransform.offsetMin;
            // Keeps the top edge where it is and places the bottom edge scrollContainerSize below
            // it.
            minOffset.y = m_containerRectTransform.offsetMax.y - scrollContainerSize;
            m_containerRectTransform.offsetMin = minOffset;

            m_scrollRect.verticalNormalizedPosition = 1.1f;
        }

        /// <summary>
        /// skillsBody and abboutBody are localisation keys in the "Dialog" table, not display text;
        /// the two headings use fixed keys from the same table.
        /// </summary>
        public void FormatCharacterInfoText(string dialogTitle, string skillsBody, string abboutBody)
        {
            // set the charcters title (ie Mavis, or Uncle Gene)
            m_dialogTitle.text = dialogTitle;

            // A fresh builder on each call, so text from a previous character is not carried over.
            m_stringBuilder = new System.Text.StringBuilder();

            // format section heading (skills)
            m_stringBuilder.Append("<b><size=\"60\"><align=\"left\">" + m_localisationService.GetLocalisedText("Dialog", "SkillsTitle") + "</align></size></b>");
            m_stringBuilder.Append("\n");
            m_stringBuilder.Append("<align=\"left\"><size=\"40\">" + m_localisationService.GetLocalisedText("Dialog", skillsBody) + "</align></size>");
            m_stringBuilder.Append("\n");
            // Two line breaks leave a blank line between the skills and bio sections.
            m_stringBuilder.Append("\n");

            // format section heading (bio)
            m_stringBuilder.Append("<b><size=\"60\"><align=\"left\">" + m_localisationService.GetLocalisedText("Dialog", "BioTitle") + "</align></size></b>");
            m_stringBuilder.Append("\n");
            m_stringBuilder.Append("<align=\"left\"><size=\"40\">" + m_localisationService.GetLocalisedText("Dialog", abboutBody) + "</align></size>");

            // Apply the content to the dialog
            m_text.text = m_stringBuilder.ToString();
            // Must come after the text is assigned, since the sizing reads the preferred height of
            // the new content.
            UpdateScrollRectSize();
        }

        /// <summary>
        /// Triggered when the player would like to proceed with the selected character
        /// </summary>
        public void TriggerSelect()
        {
            // Listeners run while the dialog is still open, before the dismissal starts.
            OnTriggerSelect(this);
            TriggerDismiss();
        }

        /// <summary>
        /// Triggered when the player back selects this dialog
        /// </summary>
        public void TriggerClose()
        {
            OnTriggerClose(this);
            TriggerDismiss();
        }
    }
}
