/*
 * Shows one line of localised character speech with the speaker's portrait inside a panel that is
 * kept within a container rect. Initialise must run before Refresh, because Refresh reads the
 * localisation service that Initialise stores, and Initialise also subscribes to the back button.
 * Refresh sets the text, shows the matching portrait, stores a normalised target position and
 * records the time. Start measures the container and panel sizes, and no positioning takes effect
 * until then. Clicks arriving through TriggerDialogDismiss or the back button raise
 * OnDialogClicked for the owner to act on.
 */
using CoreFramework;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    public sealed class CharacterDialog : DialogView
    {
        //public var
        public event CharacterDialogDelegate OnDialogClicked = null;

        /// <summary>
        /// Seconds of unscaled time after a Refresh during which TriggerDialogDismiss ignores
        /// clicks.
        /// </summary>
        private const float k_minTimeDismiss = 0.4f;

        //private var
        [SerializeField]
        private RectTransform m_containerDialog = null;

        [SerializeField]
        private RectTransform m_objectDialogPanel = null;

        [SerializeField]
        private TextMeshProUGUI m_textDialog = null;

        [Header("Portraits")]
        [SerializeField]
        private GameObject m_portraitMavis = null;

        [SerializeField]
        private GameObject m_portraitLydia = null;

        [SerializeField]
        private GameObject m_portraitUncleGene = null;

        //props
        private Dictionary<DialogData.DialogCharacter, GameObject> m_portraitObjects = null;

        private BackButtonService m_backButtonService = null;
        private LocalisationService m_localisationService = null;

        /// <summary>
        /// Set in Start. Until then UpdateAnchoredPosition does nothing, because the container and
        /// panel sizes have not been measured yet.
        /// </summary>
        private bool m_initialised = false;

        //these are used to clamp the dialog panel so that it stays within the container
        private Vector2 m_containerSize = Vector2.zero;
        /// <summary>
        /// Container size minus panel size: the largest anchored offset that still keeps the
        /// panel's far edge inside. For example, a 1000x600 container with a 400x200 panel gives
        /// bounds of 600x400.
        /// </summary>
        private Vector2 m_panelBounds = Vector2.zero;
        /// <summary>
        /// Normalised position taken from DialogData, where 0 and 1 are the two ends of
        /// m_panelBounds on each axis.
        /// </summary>
        private Vector2 m_targetAnchor = Vector2.zero;

        // the time the dialog got new data. actions are performed when this is below threshold to avoid accidental presses straight away
        private float m_timeRefreshed = 0f;

        //BASEMETHODS
        private void Awake()
        {
            m_portraitObjects = new Dictionary<DialogData.DialogCharacter, GameObject>()
            {
                { DialogData.DialogCharacter.Lydia, m_portraitLydia },
                { DialogData.DialogCharacter.Mavis, m_portraitMavis },
                { DialogData.DialogCharacter.UncleGene, m_portraitUncleGene }
            };

            // When the language service supplies a Cyrillic font, it replaces the dialog text font
            // before any text is shown.
            TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null) {
                m_textDialog.font = cyrillicFont;
            }
        }

        private void OnDestroy()
        {
            m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
        }

        private void Start()
        {
            // The flag is set before UpdateAnchoredPosition is called, so a target stored by a
            // Refresh that ran before Start is applied here.
            m_initialised = true;
            m_containerSize = m_containerDialog.rect.size;
            m_panelBounds = m_containerSize; //we want to test from the far edge not the centre
            m_panelBounds -= m_objectDialogPanel.sizeDelta;
            UpdateAnchoredPosition();
        }

        //PUBMETHODS

        protected override IEnumerator Presenting()
        {
            // Presenting and Dismissing each wait one frame and then finish, with no animation.
            yield return null;
        }

        protected override IEnumerator Dismissing()
        {
            yield return null;
        }

        public void Initialise(LocalisationService localisationService)
        {
            m_localisationService = localisationService;
            m_backButtonService = GlobalDirector.Service<BackButtonService>();
            m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;
        }

        public void Refresh(DialogData data)
        {
            // Looks up the data's key in the "Dialog" table of the localisation service.
            m_textDialog.text = m_localisationService.GetLocalisedText("Dialog", data.m_locKey);

            bool found = false;
            // Every portrait is switched off except the one matching m_source. If none matches,
            // all portraits stay hidden and an error is logged.
            foreach (KeyValuePair<DialogData.DialogCharacter, GameObject> kvp in m_portraitObjects) {
                if(kvp.Key == data.m_source) {
                    kvp.Value.SetActive(true);
                    found = true;
                } else {
                    kvp.Value.SetActive(false);
                }
            }

            if(!found) {
                Debug.LogErrorFormat("No dialog portrait for source: {0}", data.m_source);
            }

            m_targetAnchor = data.m_anchorPosition;
            UpdateAnchoredPosition();

            // Unscaled time keeps the dismiss delay running even when the game's time scale is
            // zero.
            m_timeRefreshed = Time.unscaledTime;
        }

        public void TriggerDialogDismiss()
        {
            // Example: after a Refresh at 10.0s, a click at 10.3s is ignored and a click at 10.4s
            // raises OnDialogClicked.
            if(Time.unscaledTime - m_timeRefreshed >= k_minTimeDismiss) {
                OnDialogClicked?.Invoke(this);
            }
        }

        //PRIMETHODS
        private void UpdateAnchoredPosition()
        {
            if (m_initialised) {
                Vector2 anchor;
                // Scales the normalised target by the bounds and clamps it. With bounds 600x400
                // and a target of (0.5, 1.2), x becomes 300 and y becomes 480, which is clamped to
                // 400. Negative targets clamp to 0.
                anchor.x = Mathf.Clamp(m_panelBounds.x * m_targetAnchor.x, 0f, m_panelBounds.x);
                anchor.y = Mathf.Clamp(m_panelBounds.y * m_targetAnchor.y, 0f, m_panelBounds.y);
                m_objectDialogPanel.anchoredPosition = anchor;
            }

        }

        //EVENTHANDLERS
        private void OnBackButtonPressed()
        {
            // The back button is ignored while this object is inactive. Unlike
            // TriggerDialogDismiss, it has no minimum-time guard.
            if (!gameObject.activeSelf) {
                return;
            }           

            OnDialogClicked?.Invoke(this);
        }

        //DELEGATES
        public delegate void CharacterDialogDelegate(CharacterDialog dialog);
    }
}
