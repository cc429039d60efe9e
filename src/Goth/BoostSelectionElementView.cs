/*
 * Displays one boost choice in the boost selection list and reports clicks on it. Initialise
 * stores the boost data and whether it is usable, spawns its icon and fetches the player's bank
 * account. Refresh then fills the localised texts and shows either a use icon with the owned count
 * or a buy button with the premium cost. Clicks are logged to analytics and passed on through
 * OnBoostSelected. SetInfoVisible swaps the icon and buttons for the description text.
 */
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    public sealed class BoostSelectionElementView : MonoBehaviour
    {
        public delegate void BoostSelectionDelegate(BoostType boostType);
        /// <summary>
        /// Raised from OnButtonClicked only for usable elements, carrying this element's boost
        /// type.
        /// </summary>
        public event BoostSelectionDelegate OnBoostSelected;

        [SerializeField]
        TextMeshProUGUI m_textCost;
        [SerializeField]
        TextMeshProUGUI m_textTitle;
        [SerializeField]
        TextMeshProUGUI m_textQuantity;
        [SerializeField]
        GameObject m_buttonBuy;
        [SerializeField]
        GameObject m_iconUse;
        [SerializeField]
        Transform m_boostIconContainer;
        [SerializeField]
        TextMeshProUGUI m_textDescription;
        [SerializeField]
        Button m_buttonMain;
        [SerializeField]
        GameObject m_objectPanelSelected;
        [SerializeField]
        GameObject m_objectPanelUnselected;
        [SerializeField]
        GameObject m_objectDarken;

        GothDataService m_gothDataService;
        LocalisationService m_localisationService;
        BankAccount m_account;

        BoostData m_data;
        /// <summary>
        /// When false the element is darkened, always shown unselected, and never raises
        /// OnBoostSelected.
        /// </summary>
        bool m_useable;

        /// <summary>
        /// Reads m_data, so it is only valid after Initialise has run.
        /// </summary>
        public BoostType BoostType { get { return m_data.m_boostType; } }

        void Awake()
        {
            // The description starts hidden; only SetInfoVisible(true) shows it.
            m_textDescription.gameObject.SetActive(false);

            var cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null)
            {
                m_textTitle.font = cyrillicFont;
                m_textQuantity.font = cyrillicFont;
                m_textDescription.font = cyrillicFont;
            }
        }

        /// <summary>
        /// Must run before Refresh, SetInfoVisible or BoostType, since they read the data, services
        /// and account stored here.
        /// </summary>
        public void Initialise(BoostData data, bool useable)
        {
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_data = data;
            m_useable = useable;

            var boostIcon = ResourceUtils.LoadAndInstantiateGameObject(m_data.m_prefabPathIcon);
            // Passing false keeps the icon's local layout values, so it sits inside the container
            // rather than keeping its spawn position.
            boostIcon.transform.SetParent(m_boostIconContainer, false);

            m_account = GlobalDirector.Service<BankService>().GetAccount("DefaultPlayerBank");
            m_gothDataService = GlobalDirector.Service<GothDataService>();

            // Unusable elements hide both buy and use controls, and they stay hidden because
            // Refresh only touches them for usable elements.
            if (!m_useable)
            {
                m_buttonBuy.SetActive(false);
                m_iconUse.SetActive(false);
            }

            m_objectDarken.SetActive(!useable);
        }

        public void Refresh(bool selected)
        {
            m_textTitle.text = m_localisationService.GetLocalisedText("Game", m_data.m_localisationKey);
            m_textDescription.text = m_localisationService.GetLocalisedText("Game", m_data.m_descriptionKey);

            if (!m_useable)
            {
                // Overrides the caller, so an unusable boost never shows the selected panel even
                // if it is in the selection list.
                selected = false;
            }

            m_objectPanelSelected.SetActive(selected);
            m_objectPanelUnselected.SetActive(!selected);

            if (m_useable)
            {
                // The balance is keyed by the boost type's name, so a boost of type HP reads the
                // "HP" balance.
                var quantity = m_account.GetBalance(m_data.m_boostType.ToString());
                // The quantity text is only written in this branch; the buy branch leaves whatever
                // text was there before.
                if (quantity > 0)
                {
                    // Use
                    m_textQuantity.text = quantity.ToString();

                    m_buttonBuy.SetActive(false);
                    m_iconUse.SetActive(true);
                }
                else
                {
                    // Buy
                    m_buttonBuy.SetActive(true);
                    m_iconUse.SetActive(false);

                    // The cost shown is the premium price for this boost type.
                    m_textCost.text = BoosterConfig.GetPremiumCostForBoosterType(m_data.m_boostType).ToString();
                }
            }
        }

        public void OnButtonClicked()
        {
            var analyticsService = GlobalDirector.Service<AnalyticsService>();

            analyticsService.LogParameter("UIAction", "click");
            var l_name = m_data.m_boostType.ToString();
            analyticsService.LogParameter("UIName", l_name);
            var l_currentMenu = string.Format("{0}_{1}", "boostSelect", l_name);
            analyticsService.LogParameter("UILocation", l_currentMenu);
            analyticsService.LogParameter("UIType", "button");
            analyticsService.LogEvent("uiInteraction");

            // Analytics are logged for every click, but the event fires only when the element is
            // usable and something is subscribed.
            if (OnBoostSelected != null && m_useable)
            {
                OnBoostSelected(m_data.m_boostType);
            }
        }

        public void SetInfoVisible(bool showInfo)
        {
            // Info mode hides both buy and use; leaving it restores one of them for usable
            // elements, chosen by the balance looked up under the data's id.
            if (showInfo)
            {
                m_buttonBuy.SetActive(false);
                m_iconUse.SetActive(false);
            }
            else if (m_useable)
            {
                var quantity = m_account.GetBalance(m_data.m_id);
                if (quantity > 0)
                {
                    m_iconUse.SetActive(true);
                }
                else
                {
                    m_buttonBuy.SetActive(true);
                }
            }

            m_boostIconContainer.gameObject.SetActive(!showInfo);
            // Disabling the main button stops clicks from selecting boosts while the descriptions
            // are showing.
            m_buttonMain.enabled = !showInfo;
            m_textDescription.gameObject.SetActive(showInfo);
        }
    }
}
