using UnityEngine;
using TMPro;

using CoreFramework;

namespace Goth
{
    /// <summary>
    /// Shows how many of a zone's wolf pups have been rescued, as "collected/total", on the
    /// level-select map beside the stars display.
    /// </summary>
    public sealed class WolfPupUIItem : MonoBehaviour
    {
        // MonoBehaviour
        private void Awake()
        {
            // Uses the Cyrillic font when the language service provides one. Otherwise the
            // prefab's font stays.
            TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null)
            {
                m_textWolfPups.font = cyrillicFont;
            }
        }

        // Public
        /// <summary>
        /// Counts the zone's levels that hold a wolf pup and those whose pup has been rescued,
        /// for example "2/3".
        /// </summary>
        public void Refresh(int zone)
        {
            int numCollected = 0;
            int numTotal = 0;
            GlobalDirector.Service<ProgressionService>().GetZoneWolfPupCollection(zone, out numCollected, out numTotal);

            m_textWolfPups.text = string.Format("{0}/{1}", numCollected, numTotal);
        }

        // Private
        [SerializeField]
        private TextMeshProUGUI m_textWolfPups;
    }
}
