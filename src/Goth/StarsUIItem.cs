/*
 * Shows the player's star total in a text label. In Awake it switches to the language service's
 * Cyrillic font whenever one is returned. Initialise reads the total from the progression service
 * once, and Refresh sets any later count directly.
 */
using UnityEngine;
using TMPro;

using CoreFramework;

namespace Goth
{
    public sealed class StarsUIItem : MonoBehaviour
    {
        // MonoBehaviour
        private void Awake()
        {
            TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null)
            {
                m_textStars.font = cyrillicFont;
            }
        }

        // Public
        public void Initialise(ProgressionService progressionService)
        {
            Refresh(progressionService.GetTotalStars());
        }
        
        public void Refresh(int starsCount)
        {
            m_textStars.text = starsCount.ToString();
        }

        // Private
        [SerializeField]
        private TextMeshProUGUI m_textStars;
    }
}
