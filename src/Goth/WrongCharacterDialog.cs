/*
 * Shows a localised message naming the given player type, with buttons routed to the OnBack and
 * OnCharacterSelect events. When the language service supplies a Cyrillic font, the name is
 * replaced by a fixed Russian spelling instead of the enum name.
 */
using CoreFramework;

using TMPro;

using UnityEngine;

namespace Goth
{
    public sealed class WrongCharacterDialog : GothDialogView
    {
        #region public data

        public delegate void WrongCharacterDelegate(WrongCharacterDialog dialog);
        /// <summary>
        /// Raised with this dialog by TriggerBack; nothing happens when no handler is attached.
        /// </summary>
        public event WrongCharacterDelegate OnBack;
        /// <summary>
        /// Raised with this dialog by TriggerCharacterSelect; nothing happens when no handler is
        /// attached.
        /// </summary>
        public event WrongCharacterDelegate OnCharacterSelect;
        #endregion

        #region inspector data

        [SerializeField]
        private TextMeshProUGUI m_bodyText;

        #endregion

        #region inspector data

        #endregion

        /// <summary>
        /// Fetched on the first Refresh rather than in Awake.
        /// </summary>
        LocalisationService m_localisationService;

        #region Unity lifecycle

        protected override void Awake()
        {
            base.Awake();

            var font = CoreFramework.GlobalDirector.Service<LanguageService>().GetCyrillicFont();

            if (font != null)
            {
                m_bodyText.font = font;
            }
        }

        #endregion

        #region public methods

        public void TriggerBack()
        {
            if (OnBack != null)
            {
                OnBack(this);
            }
        }

        public void TriggerCharacterSelect()
        {
            if (OnCharacterSelect != null)
            {
                OnCharacterSelect(this);
            }
        }

        /// <summary>
        /// Builds the body from the "WrongCharacterBody" entry of the "Game" table, injecting the
        /// player name under key "0".
        /// </summary>
        public void Refresh(PlayerType playerType)
        {
            if (m_localisationService == null)
            {
                m_localisationService = GlobalDirector.Service<LocalisationService>();
            }
            var bodyText = m_localisationService.GetLocalisedText("Game", "WrongCharacterBody");

            var font = CoreFramework.GlobalDirector.Service<LanguageService>().GetCyrillicFont();

            // The presence of a Cyrillic font selects the Russian names; without one the enum
            // name, e.g. "Hank", is injected.
            if(font == null)
            {
                bodyText = bodyText.Inject("0", playerType.ToString());
            }
            else
            {
                //special case for the player name in russian
                var playerTypeName = string.Empty;

                // Player types not listed here inject an empty string.
                switch (playerType)
                {
                    case PlayerType.Hank:
                        playerTypeName = "Хэнк";
                        break;
                    case PlayerType.Wendy:
                        playerTypeName = "Венди";
                        break;
                    case PlayerType.Pedro:
                        playerTypeName = "Педро";
                        break;
                }

                bodyText = bodyText.Inject("0", playerTypeName);

            }
            

            m_bodyText.text = bodyText;



        }

        #endregion

        #region private methods

        #endregion
    }
}
