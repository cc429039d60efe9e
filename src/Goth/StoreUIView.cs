using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using CoreFramework;


namespace Goth
{
    /// <summary>
    /// The store catalog's view (the StoreCatalogUI prefab), driven by StoreUIController's states:
    /// Loading shows the spinner, Revealed the offers, Purchasing the offers under a blocker. The
    /// offers sit in one scrolling list in category order, and the category tabs along the top
    /// scroll the list to their first offer and follow the list as it scrolls.
    /// </summary>
    public sealed class StoreUIView : MonoBehaviour
    {
        private const float k_focusTweenTime = 0.3f;

        // Mono behaviour
        private void OnDestroy()
        {
            TweenUtils.Stop(m_focusTween, false);

            if (m_scrollRect != null)
            {
                m_scrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
            }
        }

        // Properties
        public Transform CategoriesContainer
        {
            get { return m_categoriesContainer; }
        }

        /// <summary>
        /// Where purchased currency flies out from in the reward ceremony.
        /// </summary>
        public Vector3 RewardSpawnPos
        {
            get { return m_rewardSpawnPoint.position; }
        }

        // Public
        /// <summary>
        /// Builds the offer cards up front, one per offer the store may list, hidden until a
        /// Refresh fills them.
        /// </summary>
        public void Initialise(StoreUIController storeController, int itemCount)
        {
            m_storeController       = storeController;
            m_localisationService   = GlobalDirector.Service<LocalisationService>();

            EnsureElementCount(itemCount);

            foreach (CurrencyUIItem currencyItem in m_currencyUIItems)
            {
                currencyItem.Initialise();
            }

            // Removing first means a repeated Initialise leaves exactly one listener attached.
            m_scrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
            m_scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
        }

        /// <summary>
        /// Receives the category tabs StoreFactory created under CategoriesContainer.
        /// </summary>
        public void InitialiseCategories(Dictionary<IAPType, StoreCategoryUIView> categoryViews)
        {
            m_categoryViews = categoryViews;

            foreach (KeyValuePair<IAPType, StoreCategoryUIView> categoryView in m_categoryViews)
            {
                categoryView.Value.SetHighlighted(false);
            }
        }

        /// <summary>
        /// Fills the cards with the offers in the order given. An offer priced in premium currency
        /// can always be bought; a real-money offer only once billing is initialised. Tabs with no
        /// offers are hidden.
        /// </summary>
        public void Refresh(List<IAPData> iapData, bool billingInitialised)
        {
            // A bundle holding two characters the player does not own is listed twice, so the
            // list can be longer than the offers loaded.
            EnsureElementCount(iapData.Count);

            for (int i = 0; i < m_elementViews.Count; ++i)
            {
                StoreElementUIView elementView = m_elementViews[i];
                if (i < iapData.Count)
                {
                    bool available = iapData[i].m_premiumCost > 0 || billingInitialised;
                    elementView.gameObject.SetActive(true);
                    elementView.Refresh(iapData[i], available);
                }
                else
                {
                    elementView.gameObject.SetActive(false);
                }
            }

            m_numActiveElements = iapData.Count;

            foreach (KeyValuePair<IAPType, StoreCategoryUIView> categoryView in m_categoryViews)
            {
                categoryView.Value.gameObject.SetActive(GetFirstElementIndex(categoryView.Key) >= 0);
            }
        }

        /// <summary>
        /// A tab was pressed: scrolls to the category's first offer and tells the controller, so
        /// the store reopens on this category.
        /// </summary>
        public void FocusOnCategory(IAPType category, bool animate)
        {
            IAPType focusedCategory = FocusOnCategoryInternal(category, animate);

            m_storeController.OnCategoryChanged(focusedCategory);
        }

        public void SetLoadingState()
        {
            m_objectLoading.SetActive(true);
            m_objectPurchasing.SetActive(false);
            m_objectContents.SetActive(false);
        }

        /// <summary>
        /// A real-money purchase is in flight: the offers stay visible under a blocker.
        /// </summary>
        public void SetPurchasingState()
        {
            m_objectLoading.SetActive(false);
            m_objectPurchasing.SetActive(true);
            m_objectContents.SetActive(true);
        }

        /// <summary>
        /// Shows the offers focused on the category the store was opened for. The controller has
        /// already recorded that category, so it is not told again.
        /// </summary>
        public void SetRevealedState(IAPType targetCategory)
        {
            m_objectLoading.SetActive(false);
            m_objectPurchasing.SetActive(false);
            m_objectContents.SetActive(true);

            FocusOnCategoryInternal(targetCategory, false);
        }

        /// <summary>
        /// The close button.
        /// </summary>
        public void TriggerClose()
        {
            m_storeController.HideStore();
        }

        // Private
        private void EnsureElementCount(int count)
        {
            while (m_elementViews.Count < count)
            {
                GameObject elementObject = ResourceUtils.LoadAndInstantiateGameObject(StoreFactory.k_prefabPathStoreElement, m_elementsContainer);
                StoreElementUIView elementView = elementObject.GetComponentOrAssert<StoreElementUIView>();
                elementView.Initialise(m_storeController, m_localisationService);
                elementObject.SetActive(false);

                m_elementViews.Add(elementView);
            }
        }

        /// <summary>
        /// Highlights the category's tab and scrolls to its first offer. A category with no offers
        /// listed falls back to the first offer's category. Returns the category focused.
        /// </summary>
        private IAPType FocusOnCategoryInternal(IAPType category, bool animate)
        {
            IAPType targetCategory = GetCategory(category);
            int elementIndex = GetFirstElementIndex(targetCategory);

            if (elementIndex < 0 && m_numActiveElements > 0)
            {
                elementIndex = 0;
                targetCategory = GetCategory(m_elementViews[0].GetIapData().m_iapType);
            }

            SetHighlightedCategory(targetCategory);

            if (elementIndex >= 0)
            {
                ScrollToElement(elementIndex, animate);
            }

            return targetCategory;
        }

        /// <summary>
        /// The cards are all the same size, so card i of n sits at i / (n - 1) along the list.
        /// </summary>
        private void ScrollToElement(int elementIndex, bool animate)
        {
            TweenUtils.Stop(m_focusTween, false);
            m_focusing = false;

            float target = m_numActiveElements > 1 ? (float)elementIndex / (m_numActiveElements - 1) : 0f;
            target = Mathf.Clamp01(target);

            if (!animate)
            {
                SetScrollPosition(target);
                return;
            }

            // The highlight is already set; scroll events during the tween must not move it.
            m_focusing = true;
            float position = GetScrollPosition();
            m_focusTween = DOTween.To(() => position, value => { position = value; SetScrollPosition(value); }, target, k_focusTweenTime);
            m_focusTween.SetEase(Ease.OutCubic);
            m_focusTween.OnComplete(() => { m_focusing = false; });
        }

        /// <summary>
        /// The position along the list from 0 (first card) to 1 (last card), for a horizontal or
        /// a vertical list; a vertical list starts at the top, which is 1 in the scroll rect.
        /// </summary>
        private float GetScrollPosition()
        {
            return m_scrollRect.horizontal ? m_scrollRect.horizontalNormalizedPosition : 1f - m_scrollRect.verticalNormalizedPosition;
        }

        private void SetScrollPosition(float position)
        {
            if (m_scrollRect.horizontal)
            {
                m_scrollRect.horizontalNormalizedPosition = position;
            }
            else
            {
                m_scrollRect.verticalNormalizedPosition = 1f - position;
            }
        }

        /// <summary>
        /// As the player scrolls, the tab of the card nearest the scroll position is highlighted
        /// and becomes the category the store reopens on.
        /// </summary>
        private void OnScrollValueChanged(Vector2 normalizedPosition)
        {
            if (m_focusing || m_numActiveElements <= 0)
            {
                return;
            }

            int elementIndex = Mathf.RoundToInt(Mathf.Clamp01(GetScrollPosition()) * (m_numActiveElements - 1));
            IAPType category = GetCategory(m_elementViews[elementIndex].GetIapData().m_iapType);

            if (category != m_focusedCategory && m_categoryViews.ContainsKey(category))
            {
                SetHighlightedCategory(category);
                m_storeController.OnCategoryChanged(category);
            }
        }

        private void SetHighlightedCategory(IAPType category)
        {
            m_focusedCategory = category;

            foreach (KeyValuePair<IAPType, StoreCategoryUIView> categoryView in m_categoryViews)
            {
                categoryView.Value.SetHighlighted(categoryView.Key == category);
            }
        }

        /// <summary>
        /// Index of the first listed card in the category, or -1 when it has none.
        /// </summary>
        private int GetFirstElementIndex(IAPType category)
        {
            for (int i = 0; i < m_numActiveElements; ++i)
            {
                if (GetCategory(m_elementViews[i].GetIapData().m_iapType) == category)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The tab an offer type is listed under: no-ads and hero packs with the packs, single
        /// characters with the characters, infinite energy with the energy refills. The
        /// controller's sort by type keeps each tab's offers together.
        /// </summary>
        private static IAPType GetCategory(IAPType iapType)
        {
            switch (iapType)
            {
                case IAPType.NoAds:
                case IAPType.Heroes:
                    return IAPType.Pack;

                case IAPType.CharacterHank:
                case IAPType.CharacterPedro:
                case IAPType.CharacterWendy:
                    return IAPType.IAPCharacter;

                case IAPType.InfiniteEnergy:
                    return IAPType.Energy;

                default:
                    return iapType;
            }
        }

        [SerializeField]
        private Transform m_categoriesContainer;

        [SerializeField]
        private Transform m_elementsContainer;

        [SerializeField]
        private ScrollRect m_scrollRect;

        [SerializeField]
        private GameObject m_objectContents;

        [SerializeField]
        private GameObject m_objectLoading;

        [SerializeField]
        private GameObject m_objectPurchasing;

        [SerializeField]
        private Transform m_rewardSpawnPoint;

        [SerializeField]
        private List<CurrencyUIItem> m_currencyUIItems = new List<CurrencyUIItem>();

        private StoreUIController m_storeController;
        private LocalisationService m_localisationService;

        private Dictionary<IAPType, StoreCategoryUIView> m_categoryViews = new Dictionary<IAPType, StoreCategoryUIView>();
        private List<StoreElementUIView> m_elementViews = new List<StoreElementUIView>();
        private int m_numActiveElements;

        private IAPType m_focusedCategory = IAPType.None;
        private Tweener m_focusTween;
        private bool m_focusing;
    }
}
