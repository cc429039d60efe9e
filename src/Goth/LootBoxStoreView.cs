/*
 * Drives a loot-box store screen. It shows a countdown until the timed box refreshes, the player's
 * key balance and the key and premium prices. Each button press is logged to analytics and then
 * raises one of three events for whatever subscribes. Initialise must run before Refresh or any
 * button handler, because it resolves the services and the bank account they all use. Refresh then
 * sets the regenerating flag that Update reads every frame to redraw the countdown. The info
 * buttons leave the current screen and push a dialog listing a box's contents, and a successful
 * result from it raises the same event as that box's direct button.
 */
using UnityEngine;
using TMPro;
using CoreFramework;
using CoreFramework.Json;
using System;

namespace Goth
{
    public sealed class LootBoxStoreView : MonoBehaviour
    {
        /// <summary>
        /// Raised by OnWatchAdPressed and by a successful timed-box info dialog; through the
        /// null-conditional, SafeInvoke is not reached when nothing is subscribed.
        /// </summary>
        public event Action OnWatchAd;
        public event Action OnOpenKeyBox;
        public event Action OnOpenPremiumBox;

        /// <summary>
        /// Shown while the timed box is regenerating, and m_timeWatchButton is shown in the
        /// opposite state, so after Refresh exactly one of the two is active.
        /// </summary>
        [SerializeField] private GameObject m_timeRemainingContainer;
        [SerializeField] private TextMeshProUGUI m_timeRemainingText;
        [SerializeField] private GameObject m_timeWatchButton;

        [SerializeField] private TextMeshProUGUI m_textKeyCost;
        [SerializeField] private TextMeshProUGUI m_textPremCost;
        [SerializeField] private TextMeshProUGUI m_textCurrentKeys;

        [SerializeField] private CurrencyUIItem m_premiumUIItem;
        [SerializeField] private CurrencyUIItem m_grindUIItem;
        /// <summary>
        /// Passed with the remaining seconds to TimeUtils.GetFormattedTime in both Refresh and
        /// Update, so both draw the countdown the same way.
        /// </summary>
        [SerializeField] private int m_lettersSize = 28;

        [SerializeField] private Sprite m_TimedBoxPicture;
        [SerializeField] private Sprite m_KeyBoxPicture;
        [SerializeField] private Sprite m_PremiumBoxPicture;

        private LootBoxService m_lootBoxService;
        private LootBoxStoreController m_storeController;
        private LevelSelectUIView m_levelSelectUIView;
        private AnalyticsService m_analyticsService;
        private GothDialogService m_dialogService;

        /// <summary>
        /// Reflects ad readiness as of the last Refresh call; every box button and the close button
        /// report it as rvImpression 1 or 0.
        /// </summary>
        private bool m_adsAvailable;
        private bool m_regenerating;
        /// <summary>
        /// Kept so OnDestroy can remove the same listener that Initialise added; null before
        /// Initialise and after OnDestroy.
        /// </summary>
        private BankAccount m_bankAccount;

        private void Awake()
        {
            // font
            TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

            // The four text fields switch font only when the language service returns one;
            // otherwise they keep their serialized fonts.
            if (cyrillicFont != null)
            {
                m_timeRemainingText.font = cyrillicFont;
                m_textKeyCost.font = cyrillicFont;
                m_textPremCost.font = cyrillicFont;
                m_textCurrentKeys.font = cyrillicFont;
            }
        }

        private void Update()
        {
            // The remaining time is recomputed every frame only while regenerating. For example,
            // 90.5 seconds left is passed as the float 90.5 along with m_lettersSize.
            if (m_regenerating)
            {
                TimeSpan timeRemaining = m_lootBoxService.GetNextRefreshTime();
                m_timeRemainingText.text = TimeUtils.GetFormattedTime((float)timeRemaining.TotalSeconds, m_lettersSize);
            }
        }

        private void OnDestroy()
        {
            // If Initialise never ran, no listener was added and there is nothing to remove.
            if (m_bankAccount != null)
            {
                m_bankAccount.RemoveCurrencyListener("LootBoxKey", OnKeyBalanceUpdate);
                m_bankAccount = null;
            }
        }

        /// <summary>
        /// Only activates or deactivates the GameObject; it does not call Refresh, so the shown
        /// values are whatever the last Refresh or key listener wrote.
        /// </summary>
        public void ShowStore(bool show)
        {
            if (show == true)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        public void Initialise(LootBoxStoreController storeController, LevelSelectUIView levelSelectUIView)
        {
            m_storeController = storeController;
            m_levelSelectUIView = levelSelectUIView;
            m_lootBoxService = GlobalDirector.Service<LootBoxService>();
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();
            // The as cast gives null when the registered dialog service is not a
            // GothDialogService, and the three info handlers use this field directly.
            m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;

            m_bankAccount = GlobalDirector.Service<BankService>().GetAccount("DefaultPlayerBank");
            // Keeps the key count current between Refresh calls; OnKeyBalanceUpdate writes the new
            // balance straight into m_textCurrentKeys.
            m_bankAccount.AddCurrencyListener("LootBoxKey", OnKeyBalanceUpdate);
            // Both currency widgets start from 0 here; nothing else in this class updates them.
            m_premiumUIItem.Initialise(0);
            m_grindUIItem.Initialise(0);
        }

        /// <summary>
        /// Call after Initialise. It reads ad readiness, swaps the countdown and watch button,
        /// writes the countdown once, then fills in the key balance and both prices from the loot
        /// box service.
        /// </summary>
        public void Refresh(bool regenerating)
        {
            m_regenerating = regenerating;
            AdsService adsService = GlobalDirector.Service<AdsService>();
            m_adsAvailable = adsService.AreAdsReady();

            m_timeRemainingContainer.SetActive(m_regenerating);
            m_timeWatchButton.SetActive(!m_regenerating);

            if (m_regenerating)
            {
                // Writing the countdown here means it is correct straight away, since Update only
                // runs while the GameObject is active.
                TimeSpan timeRemaining = m_lootBoxService.GetNextRefreshTime();
                m_timeRemainingText.text = TimeUtils.GetFormattedTime((float)timeRemaining.TotalSeconds, m_lettersSize);
            }

            m_textCurrentKeys.text = m_bankAccount.GetBalance("LootBoxKey").ToString();
            m_textKeyCost.text = m_lootBoxService.m_keyCost.ToString();
            m_textPremCost.text = m_lootBoxService.m_premiumCost.ToString();
        }

        public void OnClosePressed()
        {
            // The three box handlers log the same three mission parameters, but the info handlers
            // do not.
            m_analyticsService.LogParameter("missionID", "NA"); //there is no mission so this is static "NA"
            m_analyticsService.LogParameter("missionName", "hotelOverview");
            m_analyticsService.LogParameter("missionType", "regular"); //default

            // rvImpression goes with the event as its parameter dictionary, while the other values
            // are set one by one through LogParameter.
            JsonDictionary analyticsParams = new JsonDictionary()
            {
                { "rvImpression", m_adsAvailable ? 1 : 0 }
            };

            m_analyticsService.LogParameter("UIAction", "click");
            string UIName = "close";
            m_analyticsService.LogParameter("UIName", UIName);
            // Produces "lootBox_close"; the box handlers build "lootBox_" plus their own UIName in
            // the same way.
            string locationName = $"lootBox_{UIName}";
            m_analyticsService.LogParameter("UILocation", locationName);
            m_analyticsService.LogParameter("UIType", "closeButton");
            m_analyticsService.LogEvent("uiInteraction", analyticsParams);

            // Analytics are logged before navigating back, so the event is sent even though the
            // screen is being left.
            m_levelSelectUIView.TriggerBack();
        }

        public void OnWatchAdPressed()
        {
            JsonDictionary analyticsParams = new JsonDictionary()
            {
                { "rvImpression", m_adsAvailable ? 1 : 0 }
            };

            m_analyticsService.LogParameter("missionID", "NA"); //there is no mission so this is static "NA"
            m_analyticsService.LogParameter("missionName", "hotelOverview");
            m_analyticsService.LogParameter("missionType", "regular"); //default

            m_analyticsService.LogParameter("UIAction", "click");
            string UIName = "lootBoxAd";
            m_analyticsService.LogParameter("UIName", UIName);
            string locationName = $"lootBox_{UIName}";
            m_analyticsService.LogParameter("UILocation", locationName);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction", analyticsParams);

            // The view only raises the event; playing an ad or spending currency is left to the
            // subscriber.
            OnWatchAd?.SafeInvoke();
        }

        public void OnOpenKeyBoxPressed()
        {
            JsonDictionary analyticsParams = new JsonDictionary()
            {
                { "rvImpression", m_adsAvailable ? 1 : 0 }
            };

            m_analyticsService.LogParameter("missionID", "NA"); //there is no mission so this is static "NA"
            m_analyticsService.LogParameter("missionName", "hotelOverview");
            m_analyticsService.LogParameter("missionType", "regular"); //default

            m_analyticsService.LogParameter("UIAction", "click");
            string UIName = "lootBoxKey";
            m_analyticsService.LogParameter("UIName", UIName);
            // Gives "lootBox_lootBoxKey".
            string locationName = $"lootBox_{UIName}";
            m_analyticsService.LogParameter("UILocation", locationName);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction", analyticsParams);

            OnOpenKeyBox?.SafeInvoke();
        }

        public void OnOpenPremiumBoxPressed()
        {
            JsonDictionary analyticsParams = new JsonDictionary()
            {
                { "rvImpression", m_adsAvailable ? 1 : 0 }
            };

            m_analyticsService.LogParameter("missionID", "NA"); //there is no mission so this is static "NA"
            m_analyticsService.LogParameter("missionName", "hotelOverview");
            m_analyticsService.LogParameter("missionType", "regular"); //default

            m_analyticsService.LogParameter("UIAction", "click");
            string UIName = "lootBoxGems";
            m_analyticsService.LogParameter("UIName", UIName);
            // Gives "lootBox_lootBoxGems", while the matching info button uses
            // "lootBox_lootBoxPremium_info".
            string locationName = $"lootBox_{UIName}";
            m_analyticsService.LogParameter("UILocation", locationName);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction", analyticsParams);

            OnOpenPremiumBox?.SafeInvoke();
        }

        /// <summary>
        /// Info handlers log no mission parameters and send the event without rvImpression.
        /// </summary>
        public void TriggerTimedInfoButton()
        {
            m_analyticsService.LogParameter("UIAction", "click");
            string UIName = "info";
            m_analyticsService.LogParameter("UIName", UIName);
            string locationName = $"lootBox_lootBoxAd_{UIName}";
            m_analyticsService.LogParameter("UILocation", locationName);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");

            // Leaves the store first, then pushes the dialog against the level select view.
            m_levelSelectUIView.TriggerBack();
            SpecialOfferDialog specialOfferDialog = m_dialogService.PushSpecialOfferDialog(m_levelSelectUIView, true);
            specialOfferDialog.SetTitle("Spooky Gift", "lootBox_lootBoxAd");
            specialOfferDialog.SetPicture(SpecialOfferPicture.TimedLootbox);
            specialOfferDialog.SetItems(GetLootBoxItems("LootBoxTimed"));
            // Rv cost type while the timed box is available, Free while it is regenerating; the
            // cost string is empty in both cases.
            specialOfferDialog.SetCost(!m_regenerating ? SpecialOfferCostType.Rv : SpecialOfferCostType.Free, string.Empty);
            // The result handler detaches itself, so each pushed dialog reaches it once at most,
            // even if the info button is pressed again later.
            specialOfferDialog.OnDialogResult += OnTriggerTimedDialogResult;
        }

        public void TriggerKeysInfoButton()
        {
            m_analyticsService.LogParameter("UIAction", "click");
            string UIName = "info";
            m_analyticsService.LogParameter("UIName", UIName);
            string locationName = $"lootBox_lootBoxKey_{UIName}";
            m_analyticsService.LogParameter("UILocation", locationName);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");

            m_levelSelectUIView.TriggerBack();
            SpecialOfferDialog specialOfferDialog = m_dialogService.PushSpecialOfferDialog(m_levelSelectUIView, true);
            specialOfferDialog.SetTitle("Haunted Gift", "lootBox_lootBoxKey");
            specialOfferDialog.SetPicture(SpecialOfferPicture.KeysLootbox);
            specialOfferDialog.SetItems(GetLootBoxItems("LootBoxKeys"));
            // Shows the same m_keyCost value that Refresh writes into m_textKeyCost.
            specialOfferDialog.SetCost(SpecialOfferCostType.Keys, m_lootBoxService.m_keyCost.ToString());
            specialOfferDialog.OnDialogResult += OnTriggerKeysDialogResult;
        }

        public void TriggerPremiumInfoButton()
        {
            m_analyticsService.LogParameter("UIAction", "click");
            string UIName = "info";
            m_analyticsService.LogParameter("UIName", UIName);
            string locationName = $"lootBox_lootBoxPremium_{UIName}";
            m_analyticsService.LogParameter("UILocation", locationName);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");

            m_levelSelectUIView.TriggerBack();
            SpecialOfferDialog specialOfferDialog = m_dialogService.PushSpecialOfferDialog(m_levelSelectUIView, true);
            specialOfferDialog.SetTitle("Cursed Gift", "lootBox_lootBoxPremium");
            specialOfferDialog.SetPicture(SpecialOfferPicture.PremiumLootbox);
            specialOfferDialog.SetItems(GetLootBoxItems("LootBoxPremium"));
            // Shows the same m_premiumCost value that Refresh writes into m_textPremCost.
            specialOfferDialog.SetCost(SpecialOfferCostType.Premium, m_lootBoxService.m_premiumCost.ToString());
            specialOfferDialog.OnDialogResult += OnTriggerPremiumDialogResult;
        }

        /// <summary>
        /// Unsubscribes before acting, so the dialog raising its result again does not repeat the
        /// event. A false result raises nothing.
        /// </summary>
        private void OnTriggerTimedDialogResult(SpecialOfferDialog dialog, bool isSuccess)
        {
            dialog.OnDialogResult -= OnTriggerTimedDialogResult;

            if (isSuccess)
            {
                OnWatchAd?.SafeInvoke();
            }
        }

        /// <summary>
        /// Same pattern as the timed handler; on success it raises OnOpenKeyBox exactly as the
        /// direct key button does.
        /// </summary>
        private void OnTriggerKeysDialogResult(SpecialOfferDialog dialog, bool isSuccess)
        {
            dialog.OnDialogResult -= OnTriggerKeysDialogResult;

            if (isSuccess)
            {
                OnOpenKeyBox?.SafeInvoke();
            }
        }

        /// <summary>
        /// On success it raises OnOpenPremiumBox, matching OnOpenPremiumBoxPressed but without its
        /// analytics.
        /// </summary>
        private void OnTriggerPremiumDialogResult(SpecialOfferDialog dialog, bool isSuccess)
        {
            dialog.OnDialogResult -= OnTriggerPremiumDialogResult;

            if (isSuccess)
            {
                OnOpenPremiumBox?.SafeInvoke();
            }
        }

        /// <summary>
        /// Looks up the LootBoxData entry with the given id through the metadata service's loader
        /// and returns that entry's m_contents list.
        /// </summary>
        private System.Collections.Generic.List<LootBoxContentsData> GetLootBoxItems(string lootboxFile)
        {
            LootBoxDataLoader lootBoxDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<LootBoxData>() as LootBoxDataLoader;
            return lootBoxDataLoader.GetItem(lootboxFile).m_contents;
        }

        /// <summary>
        /// Show and Hide toggle the whole GameObject, which also starts or stops Update.
        /// </summary>
        private void Show()
        {
            gameObject.SetActive(true);
        }

        private void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Only m_current is used; accountID and currency are ignored because the listener was
        /// registered for "LootBoxKey" alone.
        /// </summary>
        private void OnKeyBalanceUpdate(string accountID, string currency, BankAccount.BalanceValues balanceValues)
        {
            m_textCurrentKeys.text = balanceValues.m_current.ToString();
        }
    }
}
