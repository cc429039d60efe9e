/*
 * Builds and drives the boost selection panel shown before a level. Initialise creates one
 * BoostSelectionElementView per boost that unlocks at the current level or at a level with saved
 * progress. It seeds the selection from the player's last saved choice, minus boosts with a zero
 * balance, and subscribes to each element's selection event and to the back button. Clicking an
 * element toggles it in the selection, or buys one with premium currency when none are owned;
 * RefreshUI then pushes the selection state to every element. TriggerPlay, which the back button
 * also reaches, logs the choice and hands the selected list to OnPlayPressed.
 */
using System.Collections.Generic;
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class BoostSelectionView : MonoBehaviour
    {
        public delegate void PlayPressedDelegate(List<BoostType> selectedBoosts);
        /// <summary>
        /// Subscribers receive the live m_selectedBoosts list itself, not a copy.
        /// </summary>
        public event PlayPressedDelegate OnPlayPressed;

        [SerializeField]
        GameObject m_prefabBoostElement;
        [SerializeField]
        Transform m_boostsContainer;
        [SerializeField]
        Animator m_animator;

        ProgressionService m_progressionService;
        AnalyticsService m_analyticsService;
        BankAccount m_account;
        GothDialogService m_dialogService;
        GothDataService m_gothDataService;
        IAPService m_iapService;
        GothAudioService m_audioService;

        /// <summary>
        /// Toggled by TriggerToggleInfo and pushed to every element through SetInfoVisible.
        /// </summary>
        bool m_showInfo;
        List<BoostSelectionElementView> m_uiElements = new List<BoostSelectionElementView>();
        /// <summary>
        /// The working selection: a new list built from the saved last selection, so later adds and
        /// removes here do not change the saved progression list.
        /// </summary>
        List<BoostType> m_selectedBoosts;

        /// <summary>
        /// Purchase target and cost, set in OnBoostSelected and read again by
        /// OnBoostPurchaseConfirmed.
        /// </summary>
        BoostType m_boostPurchaseType;
        int m_boostPurchaseCost;

        void Awake()
        {
        }

        /// <summary>
        /// Must run before the other public methods, since it sets the services and the selection
        /// list they all use.
        /// </summary>
        public void Initialise(LocalDirector localDirector, LevelController levelController)
        {
            var boostDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<BoostData>() as BoostDataLoader;
            var boostDatas = boostDataLoader.GetAllItems();

            m_analyticsService = GlobalDirector.Service<AnalyticsService>();
            m_progressionService = GlobalDirector.Service<ProgressionService>();
            m_account = GlobalDirector.Service<BankService>().GetAccount("DefaultPlayerBank");
            m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
            m_gothDataService = GlobalDirector.Service<GothDataService>();
            m_iapService = GlobalDirector.Service<IAPService>();
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;

            // Removed again in OnDestroy so the service does not call back into a destroyed view.
            GlobalDirector.Service<BackButtonService>().OnBackButtonPressed += OnBackButtonPressed;

            int levelNumber = levelController.GetLevelNumber();
            // Becomes true if at least one boost unlocks exactly at this level; in that case only
            // those boosts are usable below.
            bool levelHasUnlockedBoosts = false;

            foreach (var boostData in boostDatas)
            {
                if (boostData.m_levelUnlocked == levelNumber)
                {
                    levelHasUnlockedBoosts = true;
                    break;
                }
            }

            // Remove any selected boosts that the player has run out of
            var playerSelectedBoosts = m_progressionService.ProgressionData.m_lastSelectedBoosts;
            if (playerSelectedBoosts.Count > 0)
            {
                var boostsLength = playerSelectedBoosts.Count;
                // After RemoveAt the next entry shifts into the same slot, so both the length and
                // the index go back one step. For example, with [HP, Hoover] and no HP left, HP is
                // removed, the length drops to 1 and the index to -1, and the loop then checks
                // Hoover at index 0. Only a balance of exactly zero is removed.
                for (int index = 0; index < boostsLength; index++)
                {
                    var quantity = m_account.GetBalance(playerSelectedBoosts[index].ToString());
                    if (quantity == 0)
                    {
                        m_progressionService.ProgressionData.m_lastSelectedBoosts.RemoveAt(index);
                        boostsLength--;
                        index--;
                    }
                }
            }

            // Regenerate our selected boosts
            m_selectedBoosts = new List<BoostType>(playerSelectedBoosts);

            // Generate the ui elements
            foreach (var boostData in boostDatas)
            {
                // A boost is listed if it unlocks at this level, or if progression already holds
                // level data for the level that unlocks it.
                bool include = boostData.m_levelUnlocked == levelNumber || m_progressionService.ProgressionData.m_levelData.ContainsKey(boostData.m_levelUnlocked);
                bool useable = true;

                // For example, on level 5 with boost A unlocking at 5 and boost B at 2, and level
                // 2 data saved, both are listed but only A is usable; with no boost unlocking at
                // 5, every listed boost is usable.
                if (include && levelHasUnlockedBoosts)
                {
                    useable = boostData.m_levelUnlocked == levelNumber;
                }

                if (include)
                {
                    var boostElement = Instantiate(m_prefabBoostElement, m_boostsContainer);
                    var boostElementView = boostElement.GetComponentOrAssert<BoostSelectionElementView>();
                    boostElementView.Initialise(boostData, useable);
                    // Each element is subscribed once, so one click runs OnBoostSelected once.
                    boostElementView.OnBoostSelected += OnBoostSelected;

                    m_uiElements.Add(boostElementView);
                }
            }

            // The first refresh marks the elements whose boosts survived in the saved selection.
            RefreshUI();
        }

        void OnDestroy()
        {
            GlobalDirector.Service<BackButtonService>().OnBackButtonPressed -= OnBackButtonPressed;
        }

        void OnBackButtonPressed()
        {
            // The back button starts play only while this panel is active and no dialog is open.
            if (gameObject.activeSelf && !m_dialogService.AreDialogsOpen())
            {
                TriggerPlay();
            }
        }

        public void TriggerPlay()
        {
            // Each boost reads as 1 selected, 0 not selected, or N not listed, so for example
            // "hp1_hoover0_seekerN".
            string boostLogString = string.Format("hp{0}_hoover{1}_seeker{2}", GetBoostValue(BoostType.HP), GetBoostValue(BoostType.Hoover), GetBoostValue(BoostType.Seeker));
            m_analyticsService.LogParameter("boostSelected", boostLogString);

            m_analyticsService.LogParameter("UIAction", "click");
            string l_name = "play";
            m_analyticsService.LogParameter("UIName", l_name);
            string currentMenu = string.Format("{0}_{1}", "boostSelect", l_name);
            m_analyticsService.LogParameter("UILocation", currentMenu);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");

            if (OnPlayPressed != null)
            {
                OnPlayPressed(m_selectedBoosts);
            }
        }

        public void TriggerToggleInfo()
        {
            // The first call turns info mode on, since the flag starts false.
            m_showInfo = !m_showInfo;

            m_analyticsService.LogParameter("UIAction", "click");
            string l_name = "info";
            m_analyticsService.LogParameter("UIName", l_name);
            string currentMenu = string.Format("{0}_{1}", "boostSelect", l_name);
            m_analyticsService.LogParameter("UILocation", currentMenu);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");

            if (m_showInfo)
            {
                m_audioService.Play2DSound("ButtonSelect_Positive");
            }
            else
            {
                m_audioService.Play2DSound("ButtonSelect_Negative");
            }

            foreach (var boostElement in m_uiElements)
            {
                boostElement.SetInfoVisible(m_showInfo);
            }
        }

        public void TutorialRefreshBoostUI(BoostType selectedBoost)
        {
            // Adds the boost directly, without the toggle or balance checks in OnBoostSelected,
            // then redraws.
            m_selectedBoosts.Add(selectedBoost);
            RefreshUI();
        }

        public void Show()
        {
            m_audioService.Play2DSound("ButtonSelect_Positive");
            m_animator.SetTrigger("Show");
        }

        public void Hide(bool initialSetup = false)
        {
            if (!initialSetup)
            {
                m_audioService.Play2DSound("ButtonSelect_Negative");
            }
            // initialSetup only silences the sound; the Hide trigger is always sent.
            m_animator.SetTrigger("Hide");
        }

        public void TriggerRevealed()
        {
        }

        public void TriggerDismissed()
        {
            // Once inactive, OnBackButtonPressed no longer starts play, because it checks
            // activeSelf.
            gameObject.SetActive(false);
        }

        void OnBoostSelected(BoostType boostType)
        {
            // Three cases: a selected boost is deselected, an owned boost is selected, and an
            // unowned boost is bought if the player can afford it.
            if (m_selectedBoosts.Contains(boostType))
            {
                // Remove from selection
                m_audioService.Play2DSound("ButtonSelect_Negative");
                m_selectedBoosts.Remove(boostType);
            }
            else if (m_account.GetBalance(boostType.ToString()) > 0)
            {
                // add to selection
                m_audioService.Play2DSound("ButtonSelect_Positive");
                m_selectedBoosts.Add(boostType);
            }
            else
            {
                // show purchase dialog
                m_boostPurchaseType = boostType;
                m_boostPurchaseCost = BoosterConfig.GetPremiumCostForBoosterType(m_boostPurchaseType);
                // If the player cannot afford it, the premium store opens and the selection is
                // left unchanged.
                if (!m_account.CanAfford("Premium", m_boostPurchaseCost))
                {
                    m_analyticsService.LogParameter("buttonSource", "outOfGems");
                    m_iapService.ShowStore(IAPType.Premium);
                }
                else
                {
                    // Withdraws the cost, adds one unit of the boost and selects it; for example,
                    // with a cost of 10 and 25 premium the balance drops to 15 and the boost count
                    // becomes 1.
                    m_account.Withdraw("Premium", m_boostPurchaseCost);
                    m_audioService.Play2DSound("PremiumCurrency");

                    m_account.Deposit(m_boostPurchaseType.ToString(), 1);
                    m_selectedBoosts.Add(m_boostPurchaseType);

                    RefreshUI();
                }
            }

            RefreshUI();
        }

        /// <summary>
        /// Each element is marked selected only if its boost type is in m_selectedBoosts; Refresh
        /// also redraws its texts and buy or use state.
        /// </summary>
        void RefreshUI()
        {
            foreach (var uiElement in m_uiElements)
            {
                var isSelected = m_selectedBoosts.Contains(uiElement.BoostType);
                uiElement.Refresh(isSelected);
            }
        }

        /// <summary>
        /// Repeats the purchase using the stored type and cost. The dialog is unhooked and
        /// dismissed only when the purchase succeeds; otherwise the store opens and the dialog
        /// stays.
        /// </summary>
        void OnBoostPurchaseConfirmed(PurchaseConfirmationDialog dialog)
        {
            if (!m_account.CanAfford("Premium", m_boostPurchaseCost))
            {
                m_analyticsService.LogParameter("buttonSource", "outOfGems");
                m_iapService.ShowStore(IAPType.Premium);
            }
            else
            {
                m_account.Withdraw("Premium", m_boostPurchaseCost);
                m_audioService.Play2DSound("PremiumCurrency");

                m_account.Deposit(m_boostPurchaseType.ToString(), 1);
                m_selectedBoosts.Add(m_boostPurchaseType);

                dialog.OnPurchaseCancelled -= OnBoostPurchaseCancelled;
                dialog.OnPurchaseConfirmed -= OnBoostPurchaseConfirmed;
                dialog.TriggerDismiss();

                RefreshUI();
            }
        }

        /// <summary>
        /// Unhooks both handlers before dismissing, so this dialog cannot call back into this view
        /// again.
        /// </summary>
        void OnBoostPurchaseCancelled(PurchaseConfirmationDialog dialog)
        {
            dialog.OnPurchaseCancelled -= OnBoostPurchaseCancelled;
            dialog.OnPurchaseConfirmed -= OnBoostPurchaseConfirmed;
            dialog.TriggerDismiss();
        }

        string GetBoostValue(BoostType boostType)
        {
            // With no elements every boost reads N; with an empty selection every boost reads 0,
            // even one that is not listed.
            if (m_uiElements.IsNullOrEmpty()) { return "N"; }
            if (m_selectedBoosts.IsNullOrEmpty()) { return "0"; }

            var boostElement = m_uiElements.Find(view => view.BoostType == boostType);
            if (boostElement == null)
            {
                return "N";
            }

            return m_selectedBoosts.Contains(boostType) ? "1" : "0";
        }
    }
}
