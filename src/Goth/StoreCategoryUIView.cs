/*
 * A store category tab. Initialise binds it to a store view, a title and an IAP category, a click
 * asks that view to focus on the category, and SetHighlighted swaps between the selected and
 * unselected panels. Awake applies a Cyrillic font when one is available.
 */
using UnityEngine;
using TMPro;

using CoreFramework;


namespace Goth
{
    public sealed class StoreCategoryUIView : MonoBehaviour
    {
        // Mono behaviour
        private void Awake()
        {
            // Only the unselected panel is hidden here; the selected panel keeps its prefab state
            // until SetHighlighted runs.
            m_objectPanelUnselected.SetActive(false);
            
            TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null)
            {
                m_textCategory.font = cyrillicFont;
            }
        }

        // Public
        public void Initialise(StoreUIView storeView, string titleText, IAPType categoryType)
        {
            m_storeView     = storeView;
            m_textCategory.text  = titleText;
            m_categoryType  = categoryType;
        }

        /// <summary>
        /// Initialise must run first, because m_storeView is null until it is assigned there.
        /// </summary>
        public void OnClick()
        {
            m_storeView.FocusOnCategory(m_categoryType, false);
        }

        public void SetHighlighted(bool state)
        {
            m_objectPanelSelected.SetActive(state);
            m_objectPanelUnselected.SetActive(!state);
        }

        // Private
        [SerializeField]
        private GameObject m_objectPanelSelected;

        [SerializeField]
        private GameObject m_objectPanelUnselected;

        [SerializeField]
        private TextMeshProUGUI m_textCategory;

        private StoreUIView m_storeView;
        private IAPType m_categoryType;
    }
}
