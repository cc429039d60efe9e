/*
 * Runs a debug panel in the hotel scene that changes currency balances in the "DefaultPlayerBank"
 * account, edits the total star count, and resets hotel data by reloading the Hotel scene.
 * Initialise must run before any handler, because it fetches every service the handlers use. Awake
 * hides the panel and background. The open button follows the debug tools setting, both at
 * Initialise and whenever a k_debugMenuToggled notification arrives. OnDestroy removes that
 * observer.
 */
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    public sealed class HotelDebugMenu : MonoBehaviour
    {
        //private var
        [SerializeField]
        private GameObject m_debugPanel = null;

        [SerializeField]
        private GameObject m_openMenuButtonObject = null;

        [SerializeField]
        private GameObject m_backgroundObject = null;

        [SerializeField]
        private CurrencyUIItem m_currencyUIGrind = null;

        [SerializeField]
        private CurrencyUIItem m_currencyUIPremium = null;

        [SerializeField]
        private TextMeshProUGUI m_textNumStars = null;

        //props
        private BankAccount m_account = null;
        private ProgressionService m_progressionService = null;
        private HotelDataService m_hotelDataService = null;
        private HotelUIController m_uiController = null;
        private GothAudioService m_audioService = null;
        private NotificationService m_notificationService = null;

        /// <summary>
        /// Set when ResetHotel starts a scene switch, and never cleared in this class, so later
        /// presses do nothing.
        /// </summary>
        private bool m_transitioning = false;

        //BASEMETHODS
        private void Awake()
        {
            m_debugPanel.SetActive(false);
            m_backgroundObject.SetActive(false);
            TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null) {
                m_textNumStars.font = cyrillicFont;
            }
        }

        private void OnDestroy()
        {
            if (m_notificationService != null) {
                // Only removes the observer if Initialise ran and registered it.
                m_notificationService.RemoveObserver(OnDebugMenuToggled);
            }
        }

        //PUBMETHODS
        public void Initialise(LocalDirector localDirector, HotelUIController uiController)
        {
            m_uiController = uiController;
            m_account = GlobalDirector.Service<BankService>().GetAccount("DefaultPlayerBank");
            m_progressionService = GlobalDirector.Service<ProgressionService>();
            m_hotelDataService = GlobalDirector.Service<HotelDataService>();
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            m_notificationService = GlobalDirector.Service<NotificationService>();

            m_textNumStars.text = m_progressionService.GetTotalStars().ToString();
            m_currencyUIGrind.Initialise(0);
            m_currencyUIPremium.Initialise(0);

            GothSettingsService settingsService = GlobalDirector.Service<GothSettingsService>();
            // The open button only appears while debug tools are enabled, and is re-checked when
            // the setting changes.
            m_openMenuButtonObject.SetActive(settingsService.m_debugToolsEnabled);

            m_notificationService.AddObserver(GothNotifications.k_debugMenuToggled, OnDebugMenuToggled);
        }

        public void OpenDebugMenu()
        {
            m_debugPanel.SetActive(true);
            m_backgroundObject.SetActive(true);
            // Opening hides the open button. Closing shows it again without checking the debug
            // tools setting.
            m_openMenuButtonObject.SetActive(false);
        }

        public void CloseDebugMenu()
        {
            m_debugPanel.SetActive(false);
            m_backgroundObject.SetActive(false);
            m_openMenuButtonObject.SetActive(true);
        }

        public void ClearGrindCurrency()
        {
            // Withdraws the whole current balance; for example, a balance of 250 leads to
            // Withdraw(250), leaving 0.
            int grind = m_account.GetBalance(GothIdentifiers.k_currencyGrind);
            m_account.Withdraw(GothIdentifiers.k_currencyGrind, grind);
        }

        public void AddGrindCurrency(int amount)
        {
            m_account.Deposit(GothIdentifiers.k_currencyGrind, amount);
        }

        public void ClearPremiumCurrency()
        {
            int premium = m_account.GetBalance(GothIdentifiers.k_currencyPremium);
            m_account.Withdraw(GothIdentifiers.k_currencyPremium, premium);
            // A sound plays only when premium currency is cleared.
            m_audioService.Play2DSound("PremiumCurrency", 0);
        }

        public void AddPremiumCurrency(int amount)
        {
            m_account.Deposit(GothIdentifiers.k_currencyPremium, amount);
        }

        public void ClearLevelStars()
        {
            // Star edits update the progression service, this label and the hotel StarsUI
            // together, so all three agree.
            m_progressionService.DebugModifyTotalStars(0);
            m_textNumStars.text = "0";
            m_uiController.StarsUI.Refresh(0);
        }

        public void AddLevelStars(int amount)
        {
            // Example: a total of 12 plus an amount of 3 stores 15. A negative amount subtracts.
            int newStars = m_progressionService.GetTotalStars() + amount;
            m_progressionService.DebugModifyTotalStars(newStars);
            m_textNumStars.text = newStars.ToString();
            m_uiController.StarsUI.Refresh(newStars);
        }

        public void ResetHotel()
        {
            if (!m_transitioning) {
                m_transitioning = true;
                // Hotel data is reset before the Hotel scene reloads, so the new scene loads the
                // reset state.
                m_hotelDataService.DebugResetHotel();
                GothSceneService sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;
                sceneService.SwitchToScene("Hotel", null, true, true);
            }
        }

        private void OnDebugMenuToggled(Notification notification)
        {
            GothSettingsService settingsService = GlobalDirector.Service<GothSettingsService>();
            // Reads the setting again, because the notification signals that it may have changed.
            m_openMenuButtonObject.SetActive(settingsService.m_debugToolsEnabled);
        }
    }
}
