/*
 * Runs the in-level debug menu. Initialise collects the pause service, the level UI controller and
 * the notification service, then builds one button per level and one warp button per checkpoint.
 * Handlers change grind and ammo balances in a bank account, restart or complete the level by
 * posting notifications, teleport the player to checkpoints, or reload the active scene into
 * another level. A StateComponent switches between the Main, LevelSelect and Checkpoints pages.
 * Dispose destroys the generated buttons and then the menu object itself.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Goth
{
    public sealed class DebugMenuUIController : MonoBehaviour, System.IDisposable
    {
        //private var

        private const string k_levelButtonPrefabPath = "Prefabs/UI/LevelSelectButton";
        private const string k_basicButtonPrefabPath = "Prefabs/UI/BasicButton";

        /// <summary>
        /// Page names passed to m_debugStateComponent. Each page toggle switches between its own
        /// page and Main.
        /// </summary>
        private const string k_mainState = "Main";
        private const string k_levelSelectState = "LevelSelect";
        private const string k_checkpointWarpState = "Checkpoints";

        /// <summary>
        /// ID of the bank account that the grind and ammo handlers read and change.
        /// </summary>
        [SerializeField]
        private string m_accountID = "LevelAccount";

        [SerializeField]
        private StateComponent m_debugStateComponent = null;

        [SerializeField]
        private Transform m_levelContainerTransform = null;

        [SerializeField]
        private Transform m_checkpointContainerTransform = null;

        [SerializeField]
        private TextMeshProUGUI m_levelNameText = null;

        /// <summary>
        /// Amounts moved per press. They stay at 1 until a text field passes a string that parses
        /// as an integer.
        /// </summary>
        private int m_grindAmount = 1;
        private int m_ammoAmount = 1;

        // list
        private List<LevelSelectButton> m_levelButtons = new List<LevelSelectButton>();
        private List<GameObject> m_checkpointButtons = new List<GameObject>();

        //props

        private NotificationService m_notificationService = null; 
        private LevelUIController m_levelUIController = null;
        private PauseService m_pauseService = null;

        //BASEMETHODS
        private void Awake()
        {
            TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null) {
                m_levelNameText.font = cyrillicFont;
            }
        }

        //IDISPOSABLE
        public void Dispose()
        {
            // Generated buttons are destroyed before the menu object is destroyed.
            ClearLevelSelectButtons();
            ClearCheckpointWarpButtons();
            GameObject.Destroy(gameObject);
        }

        //PUBMETHODS
        public void Initialise(LocalDirector localDirector, LevelUIController levelUIController, string levelName)
        {
            m_pauseService = localDirector.GetService<PauseService>();
            m_levelUIController = levelUIController;
            m_notificationService = GlobalDirector.Service<NotificationService>();
            // Reads the progression data and LevelManager.Instance checkpoints as they are at the
            // time Initialise runs; buttons are not rebuilt later.
            CreateLevelSelectButtons();
            CreateCheckpointWarpButtons();
            m_levelNameText.text = levelName;
        }

        public void ToggleMenu()
        {
            // Which LevelUIController call is made depends on whether the menu is showing now:
            // TriggerGameUI(false) when it is open, TriggerDebugUI when it is closed.
            if (gameObject.activeSelf) {
                m_levelUIController.TriggerGameUI(false);
            } else {
                m_levelUIController.TriggerDebugUI();
            }

            // activeSelf is read again after the controller call, so the page is reset to Main
            // only if the menu is active at that point.
            if (gameObject.activeSelf) {
                m_debugStateComponent.SetState(k_mainState);
            }
        }

        public void OnRestartLevelPressed()
        {
            m_pauseService.Unpause();
            m_notificationService.PostNotification(GothNotifications.k_restartLevel);
            // Hides the menu directly rather than through ToggleMenu, so the level UI controller
            // is not told to switch.
            gameObject.SetActive(false);
        }

        public void OnCompleteLevelPressed()
        {
            // Goes through ToggleMenu, so the level UI controller is involved, unlike the restart
            // path.
            ToggleMenu();
            m_notificationService.PostNotification(GothNotifications.k_completedLevel);
            m_pauseService.Unpause();
        }

        public void OnAddGrindPressed()
        {
            // The account is looked up on every press rather than cached.
            BankAccount account = GlobalDirector.Service<BankService>().GetAccount(m_accountID);
            account.Deposit(GothIdentifiers.k_currencyGrind, m_grindAmount);
        }

        public void OnRemoveGrindPressed()
        {
            BankAccount account = GlobalDirector.Service<BankService>().GetAccount(m_accountID);
            // No balance check is made here, unlike the ammo removal.
            account.Withdraw(GothIdentifiers.k_currencyGrind, m_grindAmount);
        }

        public void OnGrindAmountChanged(string grindString)
        {
            int grindValue = 0;
            // Text that does not parse leaves the previous amount in place. Negative numbers parse
            // and are stored.
            if(int.TryParse(grindString, out grindValue)) {
                m_grindAmount = grindValue;
            }
        }

        public void OnAddAmmoPressed()
        {
            BankAccount account = GlobalDirector.Service<BankService>().GetAccount(m_accountID);
            // Only the balance before the press is checked. With balance 9, maximum 10 and amount
            // 5, the full 5 is passed to Deposit.
            if(account.GetBalance("PhlegmBall") < account.GetMaximumBalance("PhlegmBall")) {
                account.Deposit("PhlegmBall", m_ammoAmount);
            }
        }

        public void OnRemoveAmmoPressed()
        {
            BankAccount account = GlobalDirector.Service<BankService>().GetAccount(m_accountID);
            // Only a positive balance is required. With balance 2 and amount 5, Withdraw still
            // receives 5.
            if (account.GetBalance("PhlegmBall") > 0) {
                account.Withdraw("PhlegmBall", m_ammoAmount);
            }
        }

        public void OnAmmoAmountChanged(string ammoString)
        {
            int ammoValue = 0;
            if (int.TryParse(ammoString, out ammoValue)) {
                m_ammoAmount = ammoValue;
            }
        }

        public void OnToggleCheckpointsPressed()
        {
            // FindObjectsOfType returns only active components by default. Only components of type
            // Checkpoint are flipped.
            DebugToggleComponent[] components = FindObjectsOfType<DebugToggleComponent>();
            foreach(DebugToggleComponent component in components) {
                if(component.m_type == DebugToggleType.Checkpoint) {
                    component.ToggleObjects();
                }
            }
        }

        public void OnToggleFPSPressed()
        {
            // Does nothing when there is no FPSCounter in the scene.
            FPSCounter fpsCounter = FindObjectOfType<FPSCounter>();
            if (fpsCounter != null) {
                fpsCounter.enabled = !fpsCounter.enabled;
            }
        }

        public void ToggleCheckpointWarp()
        {
            // Pressing again while on the Checkpoints page returns to Main. From any other page it
            // opens Checkpoints.
            string targetState = m_debugStateComponent.GetCurrentState().Equals(k_checkpointWarpState) ? k_mainState : k_checkpointWarpState;
            m_debugStateComponent.SetState(targetState);
        }

        public void ToggleLevelSelect()
        {
            string targetState = m_debugStateComponent.GetCurrentState().Equals(k_levelSelectState) ? k_mainState : k_levelSelectState;
            m_debugStateComponent.SetState(targetState);
        }

        //PRIMETHODS
        private void CreateLevelSelectButtons()
        {
            // Old buttons are cleared first, so repeated calls do not duplicate entries.
            ClearLevelSelectButtons();
            ProgressionService progressionService = GlobalDirector.Service<ProgressionService>();
            List<int> levelNumbers = progressionService.DebugGetAllLevelNumbers();
            foreach (int number in levelNumbers) {
                string levelName = progressionService.GetDebugLevelName(number);
                GameObject buttonObject = ResourceUtils.LoadAndInstantiateGameObject(k_levelButtonPrefabPath, m_levelContainerTransform);
                LevelSelectButton button = buttonObject.GetComponent<LevelSelectButton>();
                button.OnClick += OnLevelSelectButtonClicked;
                // The zone number comes from the level contents table for each level number.
                int zoneNumber = progressionService.LevelContentsTable.GetData(number).m_zoneNumber;
                button.Initialise(zoneNumber, number, levelName);
                m_levelButtons.Add(button);
            }
        }

        private void ClearLevelSelectButtons()
        {
            if (m_levelButtons.Count > 0) {
                for (int i = 0; i < m_levelButtons.Count; i++) {
                    // Unity objects that have already been destroyed compare equal to null, so
                    // they are skipped instead of destroyed twice.
                    if (m_levelButtons[i] != null && m_levelButtons[i].gameObject != null) {
                        GameObject.Destroy(m_levelButtons[i].gameObject);
                    }
                }

                m_levelButtons.Clear();
            }
        }

        private void OnLevelSelectButtonClicked(int zoneNumber, int levelNumber)
        {
            LevelLocalDirector levelLocalDirector = FindObjectOfType<LevelLocalDirector>();
            GothSceneService sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;
            // Reloads the active scene. After loading, the callback finds the new scene's
            // LevelLocalDirector and initialises it with the chosen zone and level, reusing that
            // director's own Character.
            sceneService.SwitchToScene(SceneManager.GetActiveScene().name, () => {
                levelLocalDirector = FindObjectOfType<LevelLocalDirector>();
                levelLocalDirector.Initialise(zoneNumber, levelNumber, levelLocalDirector.Character);
            }, true, true);
            // Unpauses and hides the menu straight away, without waiting for the scene load.
            m_pauseService.Unpause();
            gameObject.SetActive(false);
        }

        private void ClearCheckpointWarpButtons()
        {
            if (m_checkpointButtons.Count > 0) {
                for (int i = 0; i < m_checkpointButtons.Count; i++) {
                    if (m_checkpointButtons[i] != null && m_checkpointButtons[i].gameObject != null) {
                        GameObject.Destroy(m_checkpointButtons[i]);
                    }
                }

                m_checkpointButtons.Clear();
            }
        }

        private void CreateCheckpointWarpButtons()
        {
            ClearCheckpointWarpButtons();
            // Orders checkpoints by m_index, then by m_subIndex. For example, (2,1), (1,3), (1,1)
            // sort to (1,1), (1,3), (2,1).
            Comparison<CheckPoint> compare = (x, y) =>
            {
                if (x.m_importData.m_index == y.m_importData.m_index) {
                    return x.m_importData.m_subIndex.CompareTo(y.m_importData.m_subIndex);
                }

                return x.m_importData.m_index.CompareTo(y.m_importData.m_index);
            };

            // Sorts a copy, so LevelManager's own checkpoint collection keeps its order.
            List<CheckPoint> checkpoints = new List<CheckPoint>(LevelManager.Instance.Checkpoints);
            checkpoints.Sort(compare);

            for(int i = 0; i < checkpoints.Count; i++) {
                GameObject checkpointWarpObject = ResourceUtils.LoadAndInstantiateGameObject(k_basicButtonPrefabPath, m_checkpointContainerTransform);
                // Declared inside the loop, so each listener captures its own checkpoint's
                // position, one unit above it.
                Vector3 targetPos = checkpoints[i].transform.position + Vector3.up;
                Button checkpointButton = checkpointWarpObject.GetComponent<Button>();
                checkpointButton.onClick.AddListener(() =>
                {
                    // Moves the player, then closes the menu through ToggleMenu.
                    LevelManager.Instance.Player.transform.position = targetPos;
                    ToggleMenu();
                });

                TextMeshProUGUI checkpointText = checkpointButton.gameObject.FindComponent<TextMeshProUGUI>();
                // An invalid sub index is shown as having no sub index, so the label becomes, for
                // example, "Checkpoint_4" instead of "Checkpoint_4_1".
                if(checkpoints[i].m_importData.m_subIndex != SpawnImportData.k_invalidSubIndex) {
                    checkpointText.text = string.Format("Checkpoint_{0}_{1}", checkpoints[i].m_importData.m_index, checkpoints[i].m_importData.m_subIndex);
                } else {
                    checkpointText.text = string.Format("Checkpoint_{0}", checkpoints[i].m_importData.m_index);
                }

                // The button's GameObject is kept so that ClearCheckpointWarpButtons can destroy
                // it.
                m_checkpointButtons.Add(checkpointButton.gameObject);
            }
        }
    }
}
