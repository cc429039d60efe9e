/*
 * Runs a debug panel on the level select screen. It changes grind, premium, stamina and loot box
 * key balances in "DefaultPlayerBank", unlocks or completes zones through ProgressionService,
 * replays hotel tutorials, and reloads the LevelSelect scene. Initialise must run before any
 * handler, because it stores the services the handlers use. ReloadScene, ResetProgression and
 * TriggerZoneCompleteCeremony share m_transitioning, so only the first scene switch goes ahead.
 * The open button follows the debug tools setting through the k_debugMenuToggled notification.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class LevelSelectDebugMenu : MonoBehaviour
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
        private CurrencyUIItem m_currencyUILootBoxKeys = null;

        [SerializeField]
        private EnergyUIItem m_energyUI = null;

        //props
        private BankAccount m_account = null;
        private ProgressionService m_progressionService = null;
        private LevelSelectController m_levelSelectController = null;
        private GothAudioService m_audioService = null;
        private TutorialService m_tutorialService = null;
        private NotificationService m_notificationService = null;
        private GothSceneService m_sceneService = null;

        /// <summary>
        /// Shared guard for the scene-switching methods. It is never cleared here, because the
        /// scene is replaced.
        /// </summary>
        private bool m_transitioning = false;

        //BASEMETHODS
        private void Awake()
        {
            m_debugPanel.SetActive(false);
            m_backgroundObject.SetActive(false);
        }

        //PUBMETHODS
        public void Initialise(LocalDirector localDirector, LevelSelectController levelSelectController)
        {
            m_account = GlobalDirector.Service<BankService>().GetAccount("DefaultPlayerBank");
            m_progressionService = GlobalDirector.Service<ProgressionService>();
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            m_tutorialService = GlobalDirector.Service<TutorialService>();
            m_sceneService = GlobalDirector.Service<SceneService>() as GothSceneService; 

            m_levelSelectController = levelSelectController;
            m_currencyUIGrind.Initialise(0);
            m_currencyUIPremium.Initialise(0);
            m_currencyUILootBoxKeys.Initialise(0);
            m_energyUI.Initialise(false);

            GothSettingsService settingsService = GlobalDirector.Service<GothSettingsService>();
            // The open button appears only while debug tools are enabled.
            m_openMenuButtonObject.SetActive(settingsService.m_debugToolsEnabled);
            m_notificationService = GlobalDirector.Service<NotificationService>();
            // Re-checks whether the open button should show when the debug setting changes.
            m_notificationService.AddObserver(GothNotifications.k_debugMenuToggled, OnDebugMenuToggled);
        }

        public void OpenDebugMenu()
        {
            m_debugPanel.SetActive(true);
            m_backgroundObject.SetActive(true);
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
            m_audioService.Play2DSound("PremiumCurrency", 0);
        }

        public void AddPremiumCurrency(int amount)
        {
            m_account.Deposit(GothIdentifiers.k_currencyPremium, amount);
        }

        public void UnlockZone(int zoneNumber)
        {
            // The two unlock methods differ only in the boolean passed to DebugUnlockZone: true
            // here, false in UnlockZoneNoWolfPups.
            m_progressionService.DebugUnlockZone(zoneNumber, true);
        }

        public void UnlockZoneNoWolfPups(int zoneNumber)
        {
            m_progressionService.DebugUnlockZone(zoneNumber, false);
        }

        public void CompleteZone(int zoneNumber)
        {
            m_progressionService.DebugCompleteZone(zoneNumber);
        }

        public void ClearEnergy()
        {
            // Withdraws the whole stamina balance.
            int energy = m_account.GetBalance(GothIdentifiers.k_currencyStamina);
            m_account.Withdraw(GothIdentifiers.k_currencyStamina, energy);
        }

        public void AddMaxEnergy()
        {
            int currentEnergy = m_account.GetBalance(GothIdentifiers.k_currencyStamina);
            int maxEnergy = m_account.GetMaximumBalance(GothIdentifiers.k_currencyStamina);
            // Example: stamina 3 with a maximum of 5 deposits 2. At or above the maximum, nothing
            // is deposited.
            int amountToAdd = maxEnergy - currentEnergy;
            if (amountToAdd > 0) {
                m_account.Deposit(GothIdentifiers.k_currencyStamina, amountToAdd);
            }
        }

        public void ModifyEnergy(int modifyAmount)
        {
            // A negative amount withdraws its magnitude, so -4 withdraws 4. Zero goes to
            // Deposit(0).
            if (modifyAmount < 0) {
                m_account.Withdraw(GothIdentifiers.k_currencyStamina, Mathf.Abs(modifyAmount));
            } else {
                m_account.Deposit(GothIdentifiers.k_currencyStamina, modifyAmount);
            }
        }

        public void InfiniteEnergy(int seconds)
        {
            EnergyService energyService = GlobalDirector.Service<EnergyService>();
            // The seconds value is passed unchanged to EnergyService.
            energyService.SetInfiniteEnergyEnd(seconds);
        }

        public void ResetProgression()
        {
            // Checked first, so a reset requested during a switch is skipped entirely rather than
            // applied without a reload.
            if (!m_transitioning) {
                m_progressionService.DebugResetProgression();
                ReloadScene();
            }
        }

        public void ReloadScene()
        {
            if(!m_transitioning) {
                m_transitioning = true;
                // Only the debug panel is hidden before the switch; the background is left as it
                // is.
                m_debugPanel.SetActive(false);
                GothSceneService sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;
                sceneService.SwitchToScene("LevelSelect", null, true, true);
            }
        }

        public void TriggerZoneCompleteCeremony()
        {
            if (!m_transitioning) {
                m_transitioning = true;
                m_debugPanel.SetActive(false);
                // Uses the cached scene service. After the load, the callback finds the new
                // LevelSelectLocalDirector and starts its zone-complete ceremony.
                m_sceneService.SwitchToScene("LevelSelect", () => {
                    LevelSelectLocalDirector localDirector = FindObjectOfType<LevelSelectLocalDirector>();
                    localDirector.DebugTriggerZoneCompleteCeremony();
                }, true, true);
            }
        }

        public void UnlockCurrentZoneUntilFinalLevel()
        {
            // Works only while the controller reports a zone being viewed; otherwise an error is
            // logged.
            bool gotZone = m_levelSelectController.GetCurrentZone(out int currentZone);
            if (gotZone) {
                m_progressionService.DebugUnlockZoneUntilFinalLevel(currentZone);
            } else {
                Debug.LogError("Must be viewing a zone levels to use this debug command");
            }
        }

        public void TriggerHotelFTUE()
        {
            m_debugPanel.SetActive(false);
            m_backgroundObject.SetActive(false);
            FirstEncounterService encounterService = GlobalDirector.Service<FirstEncounterService>();
            // Clears HotelUnlockLevelCompleted and removes the six hotel tutorial encounters, then
            // resets hotel data and refreshes the UI before TutorialHotel1 is triggered on that
            // fresh state.
            encounterService.SetEncountered("HotelUnlockLevelCompleted", false);
            encounterService.RemoveEncounter("TutorialHotel1");
            encounterService.RemoveEncounter("TutorialHotel2");
            encounterService.RemoveEncounter("TutorialHotel3");
            encounterService.RemoveEncounter("TutorialHotel4");
            encounterService.RemoveEncounter("TutorialHotel5");
            encounterService.RemoveEncounter("TutorialHotel6");
            HotelDataService hotelDataService = GlobalDirector.Service<HotelDataService>();
            hotelDataService.DebugResetHotel();
            m_levelSelectController.DebugRefreshUI();
            TutorialService tutorialService = GlobalDirector.Service<TutorialService>();
            tutorialService.TriggerTutorial("TutorialHotel1");
        }

        public void TriggerFastForwardRenovation()
        {
            HotelDataService hotelDataService = GlobalDirector.Service<HotelDataService>();
            hotelDataService.DebugFastForwardRenovation();
            // Unlike the other hotel resets here, this saves hotel data immediately.
            hotelDataService.Save(false);
        }

        public void TriggerCheckTutorialProgress()
        {
            m_debugPanel.SetActive(false);
            m_backgroundObject.SetActive(false);
            // Hides the panel and background first, so any tutorial the check starts is not
            // covered by them.
            m_tutorialService.CheckHotelTutorialProgress();
        }

        public void ClearLootBoxKeys()
        {
            // Withdraws the whole loot box key balance.
            int lootBoxKeys = m_account.GetBalance(GothIdentifiers.k_collectibleLootBoxKey);
            m_account.Withdraw(GothIdentifiers.k_collectibleLootBoxKey, lootBoxKeys);
        }

        public void AddLootBoxKeys(int amount)
        {
            m_account.Deposit(GothIdentifiers.k_collectibleLootBoxKey, amount);
        }

        public void UnlockHotel()
        {
            FirstEncounterService encountersService = GlobalDirector.Service<FirstEncounterService>();
            // Marks the six hotel tutorials as not encountered, rather than removing them as
            // TriggerHotelFTUE does, and saves before unlocking.
            encountersService.SetEncountered("TutorialHotel1", false);
            encountersService.SetEncountered("TutorialHotel2", false);
            encountersService.SetEncountered("TutorialHotel3", false);
            encountersService.SetEncountered("TutorialHotel4", false);
            encountersService.SetEncountered("TutorialHotel5", false);
            encountersService.SetEncountered("TutorialHotel6", false);
            encountersService.Save(false);
            // The unlock happens even if ReloadScene then skips the reload because a switch is
            // already under way.
            UnlockZoneNoWolfPups(1);
            ReloadScene();
        }

        public void ShowRateUsDialog()
        {
            GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
            dialogService.PushRateUsDialog();
        }

        private void OnDestroy()
        {
            if (m_notificationService != null) {
                // Removes the observer only if Initialise ran and registered it.
                m_notificationService.RemoveObserver(OnDebugMenuToggled);
            }
        }

        private void OnDebugMenuToggled(Notification notification)
        {
            GothSettingsService settingsService = GlobalDirector.Service<GothSettingsService>();
            m_openMenuButtonObject.SetActive(settingsService.m_debugToolsEnabled);
        }
    }
}
