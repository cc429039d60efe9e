/*
 * Fills one zone card for zone select from a zone number and the unlocked and complete flags, and
 * turns a click on the card into a switch request to LevelSelectController. Initialise sets the
 * title and number, loads the zone icon prefab and, for unlocked zones that are not complete,
 * writes the star and wolf-pup tallies; OnCardClicked later reads the stored number and unlocked
 * flag. Awake creates the StringBuilder that Initialise uses, so Awake must have run first.
 */
using CoreFramework;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    /// <summary>
    /// UI for a zone represented as clickable card in zone select.
    /// </summary>
    public sealed class ZoneCardUIView : MonoBehaviour
    {
        #region Public Attributes and Variables
        /// <summary>
        /// This list is indexed directly by zone number, so entry 0 is the development zone and
        /// zone 1 uses the second path; being static, it is shared by every card.
        /// </summary>
        public static readonly List<string> k_prefabPathsZoneIcons = new List<string>()
        {
            "Prefabs/UI/LevelSelect/ZoneIcons/IconZoneDev",
            "Prefabs/UI/LevelSelect/ZoneIcons/IconZoneLobby",
            "Prefabs/UI/LevelSelect/ZoneIcons/IconZoneDungeon",
            "Prefabs/UI/LevelSelect/ZoneIcons/IconZoneKitchen",
            "Prefabs/UI/LevelSelect/ZoneIcons/IconZoneRooftops"
        };

        #endregion // Public Attributes and Variables
        #region Private Attributes and Variables
        /// <summary>
        /// This list is indexed by zone number minus one and covers zones 1 to 4.
        /// </summary>
        private readonly List<string> k_zoneNameKeys = new List<string>()
        {
            "Zone1",
            "Zone2",
            "Zone3",
            "Zone4"
        };

        private const string k_titleZoneZero = "DEVELOPMENT";
        /// <summary>
        /// These fixed denominators are appended after the counts and are not computed from any
        /// data.
        /// </summary>
        private const string k_numStarsSuffix = "/60";
        private const string k_numWolfPupsSuffix = "/3";

        #region Unity Editor
        [SerializeField] private TextMeshProUGUI m_textZoneTitle;
        [SerializeField] private TextMeshProUGUI m_textZoneNumber;
        [SerializeField] private TextMeshProUGUI m_textNumStars;
        [SerializeField] private TextMeshProUGUI m_textNumWolfpups;
        [SerializeField] private RectTransform m_zoneIconContainer;
        #endregion // Unity Editor

        private LevelSelectController m_levelSelectController;
        /// <summary>
        /// One builder serves both tallies, and its Length is reset to 0 before each so no earlier
        /// text carries over.
        /// </summary>
        private StringBuilder m_stringBuilder;
        private int m_zoneNumber;
        private bool m_unlocked;
        #endregion // Private Attributes and Variables


        #region MonoBehaviour Functions

        private void Awake()
        {
            m_stringBuilder = new StringBuilder();
        }

        #endregion // MonoBehaviour Functions


        #region Public Functions
        /// <summary>
        /// Initialise this specific zone UI instance.
        /// </summary>
        /// <param name="levelSelectController">LevelSelectController that owns us.</param>
        /// <param name="progressionService">ProgressionService om to get progression related values from.</param>
        /// <param name="zoneNumber">Which zone this UI instance represents.</param>
        /// <param name="unlocked">Is this zone unlocked?</param>
        /// <param name="complete">Is this zone complete?</param>
        public void Initialise(LevelSelectController levelSelectController, ProgressionService progressionService, int zoneNumber, bool unlocked, bool complete)
        {
            LocalisationService localisationService = GlobalDirector.Service<LocalisationService>();

            m_levelSelectController = levelSelectController;
            m_zoneNumber = zoneNumber;
            m_unlocked = unlocked;

            if (zoneNumber == 0)
            {
                // Refer to zone 0 as 'Development' instead of a number.
                m_textZoneTitle.text = k_titleZoneZero;
            }
            else if (zoneNumber <= k_zoneNameKeys.Count)
            {
                // Offset zone number because our card names start at zero.
                m_textZoneTitle.text = localisationService.GetLocalisedText("Game", k_zoneNameKeys[zoneNumber - 1]);
            }
            // A zone above the key count skips both title branches and keeps the prefab's title
            // text; the number label, however, is set for every zone, including 0.
            m_textZoneNumber.text = zoneNumber.ToString();

            if (m_unlocked)
            {
                // The icon is loaded only for unlocked cards, so a locked card's icon container is
                // left as it is.
                ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathsZoneIcons[zoneNumber], m_zoneIconContainer);

                // Complete zones skip this block, so their star and pup labels keep the prefab's
                // text.
                if (!complete)
                {
                    if (zoneNumber == 0)
                    {
                        // Zone 0 shows "-" in both tallies and never asks the progression service.
                        m_textNumStars.text = "-";
                        m_textNumWolfpups.text = "-";
                    }
                    else
                    {
                        int numStars, numWolfPups;
                        // For example, 12 stars and 2 pups give "12/60" and "2/3".
                        progressionService.GetNumCollectionsForZone(zoneNumber, out numStars, out numWolfPups);

                        m_stringBuilder.Length = 0;
                        m_stringBuilder.Append(numStars.ToString());
                        m_stringBuilder.Append(k_numStarsSuffix);
                        m_textNumStars.text = m_stringBuilder.ToString();

                        m_stringBuilder.Length = 0;
                        m_stringBuilder.Append(numWolfPups.ToString());
                        m_stringBuilder.Append(k_numWolfPupsSuffix);
                        m_textNumWolfpups.text = m_stringBuilder.ToString();
                    }
                }
            }

            TMP_FontAsset font = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

            if (font != null)
            {
                m_textZoneTitle.font = font;
                m_textZoneNumber.font = font;

                // The title and number labels are used without a check, while the two tally labels
                // are null-checked before their font is swapped.
                if(m_textNumStars != null) 
			    {
				    m_textNumStars.font = font;
			    }

			    if(m_textNumWolfpups != null) 
		        {
	                m_textNumWolfpups.font = font;
		        }	
		    }
        }

        public void OnCardClicked()
        {
            // Locked cards ignore clicks; only an unlocked card asks the controller to switch to
            // its zone number.
            if (m_unlocked)
            {
                m_levelSelectController.TriggerSwitchToZone(m_zoneNumber);
            }
        }
        #endregion // Public Functions
    }
}
