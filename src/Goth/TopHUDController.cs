/*
 * Keeps the in-level top bar in step with play. Initialise hooks health changes from the player
 * and ammo changes from the level bank account, gives each currency item its maximum, and loads
 * the ammo icon for the player type. Update rewrites the level time text every frame. Awake
 * extends the bar by up to 20 units depending on aspect ratio and sets the debug button from the
 * settings, and the button is updated again on each debug-menu toggle notification. The pause and
 * debug buttons toggle their screens, and OnDestroy stops tweens and removes the notification and
 * ammo listeners.
 */
namespace Goth
{
    using System.Collections.Generic;
    using System.Text;
    using CoreFramework;
    using DG.Tweening;
    using TMPro;
    using UnityEngine;

    public sealed class TopHUDController : MonoBehaviour
    {
        private const float k_tweenTime = 0.5f;

        /// <summary>
        /// Aspect-ratio band used in Awake. At 4:3 or narrower the bar gets no extra offset, and at
        /// 16:9 or wider it gets the full k_hudOffsetMax.
        /// </summary>
        private const float k_aspectRatioMax = 16f / 9f;
        private const float k_aspectRatioMin = 4f / 3f;
        private const float k_hudOffsetMax = 20f;

        /// <summary>
        /// Prefab name for each player type, appended to k_prefabPathAmmoIcon. A type missing from
        /// this table logs an error and gets no icon.
        /// </summary>
        private readonly Dictionary<PlayerType, string> k_ammoIconPrefabNames = new Dictionary<PlayerType, string>()
        {
            {PlayerType.Hank, "AmmoIconHank" },
            {PlayerType.Wendy, "AmmoIconWendy" },
            {PlayerType.Mavis, "AmmoIconMavis" },
            {PlayerType.Pedro, "AmmoIconPedro" }
        };

        private const string k_prefabPathAmmoIcon = "Prefabs/UI/Level/AmmoIcons/";

        // Our top HUD
        [SerializeField]
        private RectTransform m_topHUDContainer;
        [SerializeField]
        private TextMeshProUGUI m_healthText;
        [SerializeField]
        private TextMeshProUGUI m_timeText;
        [SerializeField]
        private TextMeshProUGUI m_ammunitionText;        
        [SerializeField]
        private GameObject m_debugButton;        
        /// <summary>
        /// Each item is set up in Initialise with a maximum chosen by its currency ID.
        /// </summary>
        [SerializeField]
        private List<CurrencyUIItem> m_currencyUIItems = new List<CurrencyUIItem>();
        [SerializeField]
        private Transform m_containerAmmoIcon;


        // Backing Data
        private PauseScreenView m_pauseUI;
        private DebugMenuUIController m_debugUI;
        private PlayerController m_player;
        private LevelTimeService m_timeService;
        /// <summary>
        /// Level account used for ammo. It is kept so OnDestroy can remove the ammo listener.
        /// </summary>
        private BankAccount m_bankAccount;

        // Tweening Values for Ammunition
        private DG.Tweening.Tweener m_ammunitionTweener;
        private DG.Tweening.Tweener m_numericScrollTween;

        /// <summary>
        /// Reused by UpdateAmmo, cleared by setting Length to 0 before each write.
        /// </summary>
        private StringBuilder m_stringBuilder = new StringBuilder();
        private NotificationService m_notificationService;

        private int m_healthMax;
        private int m_ammoMax;

        //-------------------------------------------------------------------
        // Awake
        //-------------------------------------------------------------------
        void Awake()
        {
            var fontCyrillic = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

            if (fontCyrillic != null)
            {
                m_healthText.font = fontCyrillic;
                m_timeText.font = fontCyrillic;
                m_ammunitionText.font = fontCyrillic;
            }

            m_notificationService = GlobalDirector.Service<NotificationService>();
            var settingsService = GlobalDirector.Service<GothSettingsService>();

            // Settings
            m_debugButton.SetActive(settingsService.m_debugToolsEnabled);
            // The debug button's visibility is applied again from the settings whenever this
            // notification fires.
            m_notificationService.AddObserver(GothNotifications.k_debugMenuToggled, OnDebugMenuToggled);

            float ratio = CoreFramework.ScreenUtils.AspectRatio();
            // Resize Top bar to midage, cap at 16:9
            float pos = Mathf.Clamp01((ratio - k_aspectRatioMin) * (1.0f / (k_aspectRatioMax - k_aspectRatioMin)));
            float offset = (k_hudOffsetMax) * pos;
            // Sets the bottom edge offset units below the parent's bottom edge and adds the same
            // offset to the height.
            m_topHUDContainer.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, -offset, m_topHUDContainer.rect.height + offset);
        }

        //-------------------------------------------------------------------
        // Update
        //-------------------------------------------------------------------
        void Update()
        {
            UpdateTime();
        }

        //-------------------------------------------------------------------
        // OnDestroy
        //-------------------------------------------------------------------
        void OnDestroy()
        {
            TweenUtils.Stop(m_ammunitionTweener, false);
            TweenUtils.Stop(m_numericScrollTween, false);

            if (m_notificationService != null)
            {
                m_notificationService.RemoveObserver(OnDebugMenuToggled);
            }

            // m_bankAccount is set only in Initialise, so the listener is removed only if
            // Initialise ran. With unlimited ammo no listener was added in the first place.
            if (m_bankAccount != null)
            {
                m_bankAccount.RemoveCurrencyListener("PhlegmBall", OnAmmoAmountChanged);
            }
        }

        //-------------------------------------------------------------------
        // Initialise
        //-------------------------------------------------------------------
        public void Initialise(LocalDirector localDirector, PlayerController playerCharacter, PlayerType playerType, PauseScreenView pauseUI, DebugMenuUIController debugUI, LevelData levelData)
        {
            m_player = playerCharacter;
            m_pauseUI = pauseUI;
            m_debugUI = debugUI;

            m_healthMax = m_player.m_healthComponent.MaximumHealth;
            // The health text shows the current value at once, then follows OnHealthChanged.
            UpdateHealth(m_player.m_healthComponent.CurrentHealth);
            m_player.m_healthComponent.OnHealthChanged += UpdateHealth;

            // Once this is set, Update starts writing the time text.
            m_timeService = localDirector.GetService<LevelTimeService>();
            
            // Wolfpups and Shrunken Heads
            m_bankAccount = GlobalDirector.Service<BankService>().GetAccount("LevelAccount");
            
            // unlimmited ammo for wendy
            var handleWeapon = m_player.m_view.GetComponent<GothHandleWeapon>();            
            m_ammoMax = handleWeapon.GetMaxAmmo();
            
            // limited or unlimited ammo
            if (handleWeapon.UnlitmedAmmo)
            {
                // Unlimited ammo shows an infinity sign and skips the bank listener, so the ammo
                // text does not change after this.
                m_ammunitionText.text = "∞";                
            }
            else
            {
                UpdateAmmo(m_bankAccount.GetBalance("PhlegmBall"));
                m_bankAccount.AddCurrencyListener("PhlegmBall", OnAmmoAmountChanged);
            }


            // Process the list of currency based displays
            foreach (var currencyItem in m_currencyUIItems)
            {
                // Currencies other than WolfPup and ShrunkenHead keep a maximum of 0.
                int maxAmount = 0;

                // setup the max amounts, based on the currency type
                switch (currencyItem.GetCurrencyID())
                {
                    case "WolfPup":
                        maxAmount = 1;
                        break;
                    case "ShrunkenHead":
                        // if we have no heads for this level, hide the UI
                        if(levelData.m_objectiveCollect <= 0)
                        {
                            // A level without a head objective disables and hides the heads item,
                            // but the item is still initialised with 0 below.
                            currencyItem.enabled = false;
                            currencyItem.gameObject.SetActive(false);
                        }
                        else
                        {
                            maxAmount = levelData.m_objectiveCollect;
                        }
                        break;
                }

                // initialise the display
                currencyItem.Initialise(maxAmount);
            }

            // Load and display the correct ammo icon prefab
            if (!k_ammoIconPrefabNames.ContainsKey(playerType))
            {
                // Icon loading is the last step, so returning early skips nothing else.
                Debug.LogErrorFormat("Unhandled player type: {0}", playerType);
                return;
            }
            // For example, Hank gives Prefabs/UI/Level/AmmoIcons/AmmoIconHank, which is
            // instantiated under m_containerAmmoIcon.
            var prefabPath = k_prefabPathAmmoIcon + k_ammoIconPrefabNames[playerType];
            ResourceUtils.LoadAndInstantiateGameObject(prefabPath, m_containerAmmoIcon);
        }

        //-------------------------------------------------------------------
        // OnPausePressed
        //-------------------------------------------------------------------
        public void OnPausePressed()
        {
            // check if the pause screen is being toggled open or closed
            if (!m_pauseUI.gameObject.activeSelf)
            {
                // The pause screen's own active flag decides between opening it and resuming.
                m_pauseUI.OnPausePressed();
            }
            else
            {
                m_pauseUI.OnResumePressed();
            }

        }

        //-------------------------------------------------------------------
        // OnDebugButtonPressed
        //-------------------------------------------------------------------
        public void OnDebugButtonPressed()
        {
            // With no debug menu given to Initialise, the button does nothing.
            if (m_debugUI != null)
            {
                m_debugUI.ToggleMenu();
            }
        }

        //-------------------------------------------------------------------
        // UpdateHealth
        //-------------------------------------------------------------------
        private void UpdateHealth(int health)
        {
            m_healthText.text = health.ToString();
        }

        //-------------------------------------------------------------------
        // UpdateTime
        //-------------------------------------------------------------------
        private void UpdateTime()
        {
            // The time service is null until Initialise, so the time text starts ticking only
            // after that.
            if (m_timeService != null)
            {
                m_timeText.text = TimeUtils.GetFormattedTime(m_timeService.GetCurrentTime(), 30);
            }
        }

        private void OnAmmoAmountChanged(string accountID, string currency, BankAccount.BalanceValues balanceValues)
        {
            // Bank callback for PhlegmBall; only the current balance is shown.
            UpdateAmmo(balanceValues.m_current);
        }

        private void UpdateAmmo(int amount)
        {
            // update current amount
            m_stringBuilder.Length = 0;
            m_stringBuilder.Append(amount.ToString());
            m_ammunitionText.text = m_stringBuilder.ToString();
        }

        void OnDebugMenuToggled(Notification notification)
        {
            var settingsService = GlobalDirector.Service<GothSettingsService>();
            // Reads the setting again instead of using the notification's contents.
            m_debugButton.SetActive(settingsService.m_debugToolsEnabled);
        }
    }
}
