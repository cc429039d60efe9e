/*
 * Runs a special-offer dialog: the caller sets a title with an analytics location, a header
 * picture, the item grid and the cost display, then hears the outcome through OnDialogResult,
 * false on close and true on confirm. The grid is filled either from fixed quantities per IAPType
 * or from loot-box contents. For loot boxes, item weights are grouped with all boost kinds merged,
 * and each group's share of the total weight picks its rarity label and panel sprite. Both buttons
 * log a uiInteraction analytics event built from the analytics location. On the LevelSelect scene,
 * a dialog opened for the loot-box store reopens the loot-box view through m_levelSelectUI before
 * dismissing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Goth
{
    public sealed class SpecialOfferDialog : GothDialogView
    {
        #region public data

        /// <summary>
        /// Raised after dismissal has begun: true from TriggerConfirm, false from TriggerDismiss,
        /// which the back button also reaches.
        /// </summary>
        public event Action<SpecialOfferDialog, bool> OnDialogResult;

        /// <summary>
        /// Read only when m_isForLootboxStore is true and the active scene is LevelSelect; in that
        /// case the caller must set it or both button handlers throw.
        /// </summary>
        [HideInInspector]
        public LevelSelectUIView m_levelSelectUI;

        [HideInInspector]
        public bool m_isForLootboxStore;

        #endregion

        #region private data

        /// <summary>
        /// Built in Awake from inspector sprites; lookups go through GetSpriteForItemType, which
        /// yields null for unmapped types.
        /// </summary>
        private Dictionary<IAPType, Sprite> m_ItemTypeToSpriteMap;

        private Dictionary<SpecialOfferPicture, Sprite> m_Pictures;

        /// <summary>
        /// Display names for grid entries; indexed directly, so an IAPType missing here throws
        /// KeyNotFoundException in either SetItems overload.
        /// </summary>
        private Dictionary<IAPType, string> m_ItemTypeToNameMap = new Dictionary<IAPType, string>
        {
            { IAPType.Grind, "Coins" },
            { IAPType.Premium, "Gems" },
            { IAPType.Boost, "Boosters" },
            { IAPType.BoostHP, "Hearts" },
            { IAPType.BoostHoover, "Hoovers" },
            { IAPType.BoostSeeker, "Seekers" },
            { IAPType.InfiniteEnergy, "Energy" },
            { IAPType.Key, "Keys" },
            { IAPType.NoAds, "No-Ads" },
            { IAPType.Heroes, "Heroes" }
        };

        /// <summary>
        /// Prefix of the UILocation analytics value, e.g. "shop" gives "shop_close" or "shop_buy";
        /// until SetTitle runs, the values are "_close" and "_buy".
        /// </summary>
        private string m_AnalyticsLocation = string.Empty; // this value is for use in analytics calls

        /// <summary>
        /// Null when the language service has no Cyrillic font; each text setter then keeps the
        /// prefab's font.
        /// </summary>
        private TMP_FontAsset cyrillicFont;

        #endregion

        #region inspector data

        [SerializeField] private GameObject m_ConfirmButtonObject;
        [SerializeField] private GameObject m_IapCostObject;
        [SerializeField] private GameObject m_RvCostObject;
        [SerializeField] private GameObject m_KeysCostObject;
        [SerializeField] private GameObject m_PremiumCostObject;
        [SerializeField] private GameObject m_FreeCostObject;

        [SerializeField] private TMP_Text m_Title;

        [SerializeField] private TMP_Text m_IapCost;
        [SerializeField] private TMP_Text m_KeysCost;
        [SerializeField] private TMP_Text m_PremiumCost;

        [SerializeField] private GameObject m_grid;
        [SerializeField] private GameObject m_SpecialOfferElementPrefab;

        [SerializeField] private Image m_BigPicture;

        [SerializeField] private Sprite m_IconCommon;
        [SerializeField] private Sprite m_IconRare;
        [SerializeField] private Sprite m_IconEpic;
        [SerializeField] private Sprite m_IconGrind;
        [SerializeField] private Sprite m_IconPremium;
        [SerializeField] private Sprite m_IconStamina;
        [SerializeField] private Sprite m_IconKey;
        [SerializeField] private Sprite m_IconNoAds;
        [SerializeField] private Sprite m_IconBoost;
        [SerializeField] private Sprite m_IconBoostHp;
        [SerializeField] private Sprite m_IconBoostSeeker;
        [SerializeField] private Sprite m_IconBoostHoover;
        [SerializeField] private Sprite m_IconHeroes;

        [SerializeField] private Sprite m_starterPackPicture;
        [SerializeField] private Sprite m_heroesPackPicture;
        [SerializeField] private Sprite m_timedLootboxPicture;
        [SerializeField] private Sprite m_keysLootboxPicture;
        [SerializeField] private Sprite m_premiumLootboxPicture;

        #endregion

        #region Unity lifecycle

        /// <summary>
        /// The maps are built here because C# field initialisers cannot read the instance sprite
        /// fields assigned in the inspector.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            m_ItemTypeToSpriteMap = new Dictionary<IAPType, Sprite>
            {
                { IAPType.Grind, m_IconGrind },
                { IAPType.Premium, m_IconPremium },
                { IAPType.Boost, m_IconBoost },
                { IAPType.BoostHP, m_IconBoostHp },
                { IAPType.BoostHoover, m_IconBoostHoover },
                { IAPType.BoostSeeker, m_IconBoostSeeker },
                { IAPType.InfiniteEnergy, m_IconStamina },
                { IAPType.Key, m_IconKey },
                { IAPType.NoAds, m_IconNoAds },
                { IAPType.Heroes, m_IconHeroes }
            };

            m_Pictures = new Dictionary<SpecialOfferPicture, Sprite>
            {
                { SpecialOfferPicture.StarterPack, m_starterPackPicture },
                { SpecialOfferPicture.HeroesPack, m_heroesPackPicture },
                { SpecialOfferPicture.TimedLootbox, m_timedLootboxPicture },
                { SpecialOfferPicture.KeysLootbox, m_keysLootboxPicture },
                { SpecialOfferPicture.PremiumLootbox, m_premiumLootboxPicture }
            };

            cyrillicFont = CoreFramework.GlobalDirector.Service<CoreFramework.LanguageService>().GetCyrillicFont();
        }

        #endregion

        #region public methods

        public void SetTitle(string title, string analyticsLocation)
        {
            if (cyrillicFont != null)
            {
                m_Title.font = cyrillicFont;
            }
            m_Title.text = title;
            m_AnalyticsLocation = analyticsLocation;
        }

        public void SetPicture(SpecialOfferPicture picture)
        {
            // Indexed directly, so a picture without an entry in m_Pictures throws.
            m_BigPicture.sprite = m_Pictures[picture];
        }

        /// <summary>
        /// Clears the grid and adds one element per entry. A quantity of zero or less shows no
        /// number: {Key: 3} shows "3 Keys", while {NoAds: 0} shows " No-Ads" with a leading space.
        /// </summary>
        public void SetItems(Dictionary<IAPType, int> items)
        {
            m_grid.ClearChildren();

            foreach (var item in items)
            {
                var element = Instantiate(m_SpecialOfferElementPrefab, m_grid.transform);
                var uiSpecialOfferElement = element.GetComponent<SpecialOfferUiElement>();
                if (cyrillicFont != null)
                {
                    uiSpecialOfferElement.description.font = cyrillicFont;
                }

                uiSpecialOfferElement.image.sprite = GetSpriteForItemType(item.Key);

                var quantity = item.Value > 0 ? item.Value.ToString() : string.Empty;
                uiSpecialOfferElement.description.text = $"{quantity} {m_ItemTypeToNameMap[item.Key]}";
            }
        }

        // Group all boost types into a common category
        private LootBoxData.LootBoxItem GroupItems(LootBoxContentsData lootBoxContentsData)
        {
            // Seeker, hoover and health boosts all map to Boost so their weights sum into one grid
            // entry; every other item type forms its own group.
            switch (lootBoxContentsData.m_itemType)
            {
                case LootBoxData.LootBoxItem.BoostSeeker:
                case LootBoxData.LootBoxItem.BoostHoover:
                case LootBoxData.LootBoxItem.BoostHealth:
                    return LootBoxData.LootBoxItem.Boost;
                default:
                    break;
            }

            return lootBoxContentsData.m_itemType;
        }

        /// <summary>
        /// Pairs a grouped item type with its summed weight for the rarity calculation.
        /// </summary>
        private struct LootboxItem
        {
            public LootBoxData.LootBoxItem itemType;
            public float weight;
        }

        /// <summary>
        /// Rarity comes from each group's share of the combined weight. Example: Grind 60, Premium
        /// 5, BoostSeeker 20 and BoostHealth 15 give groups Grind 60, Premium 5 and Boost 35 out of
        /// 100. Grind at 0.6 is Common, Premium at 0.05 is Epic, and Boost at 0.35 is Common
        /// because it exceeds 0.3.
        /// </summary>
        public void SetItems(List<LootBoxContentsData> items)
        {
            m_grid.ClearChildren();

            // A deferred LINQ query, so the grouping is evaluated once by the Sum below and again
            // by the foreach; both give the same groups as long as items is unchanged.
            var groupedItems = items.GroupBy(GroupItems).Select(group => new LootboxItem
            {
                itemType = group.Key,
                weight = group.Select(item => item.m_weight).Sum()
            });
            var totalWeight = groupedItems.Sum(item => item.weight); // sum the groups to get chances based only on item rarity

            foreach (var item in groupedItems)
            {
                var element = Instantiate(m_SpecialOfferElementPrefab, m_grid.transform);
                var uiSpecialOfferElement = element.GetComponent<SpecialOfferUiElement>();
                if (cyrillicFont != null)
                {
                    uiSpecialOfferElement.rarity.font = cyrillicFont;
                    uiSpecialOfferElement.description.font = cyrillicFont;
                }
                // The loot-box item is converted to IAPType so the shared sprite and name maps
                // serve both overloads; the result must be a key of m_ItemTypeToNameMap or the
                // name lookup below throws.
                var iapType = IAPData.LootBoxItemToIAP(item.itemType);
                var rarity = GetItemRarity(item, totalWeight);

                uiSpecialOfferElement.panel.sprite = GetPanelForRarity(rarity);
                // The panel is enabled only in this overload; the fixed-quantity overload leaves
                // the prefab's panel as it is.
                uiSpecialOfferElement.panel.enabled = true;

                uiSpecialOfferElement.rarity.text = rarity.ToString();
                uiSpecialOfferElement.image.sprite = GetSpriteForItemType(iapType);
                uiSpecialOfferElement.description.text = m_ItemTypeToNameMap[iapType];
            }
        }

        /// <summary>
        /// Keys are Rare regardless of weight. Infinite energy is Rare only for a share in [0.11,
        /// 0.2) and Epic otherwise, so both 0.05 and 0.5 come out Epic. Boost is Rare up to 0.3
        /// inclusive and Common above. All other types are Epic below 0.06, Rare below 0.11 and
        /// Common otherwise, e.g. 0.08 is Rare.
        /// </summary>
        private SpecialOfferItemRarity GetItemRarity(LootboxItem item, float totalWeight)
        {
            // With a total weight of 0 this is NaN, so every comparison fails: infinite energy
            // comes out Epic, keys Rare, and all other types Common.
            var percent = item.weight / totalWeight;

            if (item.itemType == LootBoxData.LootBoxItem.Key)
            {
                return SpecialOfferItemRarity.Rare;
            }

            if (item.itemType == LootBoxData.LootBoxItem.InfiniteEnergy)
            {
                if (percent >= 0.11f && percent < 0.2f)
                {
                    return SpecialOfferItemRarity.Rare;
                }

                return SpecialOfferItemRarity.Epic;
            }

            if (item.itemType == LootBoxData.LootBoxItem.Boost)
            {
                if (percent <= 0.3f)
                {
                    return SpecialOfferItemRarity.Rare;
                }

                return SpecialOfferItemRarity.Common;
            }

            if (percent < 0.06f)
            {
                return SpecialOfferItemRarity.Epic;
            }

            if (percent < 0.11f)
            {
                return SpecialOfferItemRarity.Rare;
            }

            return SpecialOfferItemRarity.Common;
        }

        /// <summary>
        /// Hides every cost group, then shows only the one for the type. The amount is written only
        /// for Iap, Keys and Premium and is ignored for Rv and Free. Unavailable shows no cost and
        /// hides the confirm button.
        /// </summary>
        public void SetCost(SpecialOfferCostType type, string amount = "")
        {
            //default to all cost type sprites not being visible
            m_IapCostObject.SetActive(false);
            m_RvCostObject.SetActive(false);
            m_KeysCostObject.SetActive(false);
            m_PremiumCostObject.SetActive(false);
            m_FreeCostObject.SetActive(false);

            //set the confirm button to visible/not visible if we are unavailable or not
            m_ConfirmButtonObject.SetActive(type != SpecialOfferCostType.Unavailable);

            // Only the IAP cost label gets the Cyrillic font; the keys and premium labels keep the
            // prefab font.
            if (cyrillicFont != null)
            {
                m_IapCost.font = cyrillicFont;
            }

            //toggle the cost type we care about
            switch (type)
            {
                case SpecialOfferCostType.Iap:
                    m_IapCostObject.SetActive(true);
                    m_IapCost.text = amount;
                    break;

                case SpecialOfferCostType.Rv:
                    m_RvCostObject.SetActive(true);
                    break;

                case SpecialOfferCostType.Keys:
                    m_KeysCostObject.SetActive(true);
                    m_KeysCost.text = amount;
                    break;

                case SpecialOfferCostType.Premium:
                    m_PremiumCostObject.SetActive(true);
                    m_PremiumCost.text = amount;
                    break;

                case SpecialOfferCostType.Free:
                    m_FreeCostObject.SetActive(true);
                    break;

                case SpecialOfferCostType.Unavailable:
                    break;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Logs the close interaction, reopens the loot-box view when that applies, plays the
        /// negative sound and dismisses; only then does it report false, so listeners run after
        /// dismissal has begun.
        /// </summary>
        public override void TriggerDismiss()
        {
            // analytics
            m_analyticsService.LogParameter("UIAction", "click");
            var uiName = "close";
            m_analyticsService.LogParameter("UIName", uiName);
            var uiLocation = $"{m_AnalyticsLocation}_{uiName}";
            m_analyticsService.LogParameter("UILocation", uiLocation);
            m_analyticsService.LogParameter("UIType", "closeButton");
            m_analyticsService.LogEvent("uiInteraction");

            // The LevelSelect scene check limits use of m_levelSelectUI to the scene where the
            // caller supplies it.
            if (string.Equals(SceneManager.GetActiveScene().name, "LevelSelect") && m_isForLootboxStore)
            {
                m_levelSelectUI.TriggerShowLootboxes();
            }

            m_audioService.Play2DSound("ButtonSelect_Negative");
            base.TriggerDismiss();

            OnDialogResult.SafeInvoke(this, false);
        }

        /// <summary>
        /// Mirrors TriggerDismiss with "buy" analytics, no sound and a true result. It calls
        /// base.TriggerDismiss directly, so the close analytics and negative sound in this class's
        /// override do not run.
        /// </summary>
        public void TriggerConfirm()
        {
            // analytics
            m_analyticsService.LogParameter("UIAction", "click");
            var uiName = "buy";
            m_analyticsService.LogParameter("UIName", uiName);
            var uiLocation = $"{m_AnalyticsLocation}_{uiName}";
            m_analyticsService.LogParameter("UILocation", uiLocation);
            m_analyticsService.LogParameter("UIType", "buyButton");
            m_analyticsService.LogEvent("uiInteraction");

            if (string.Equals(SceneManager.GetActiveScene().name, "LevelSelect") && m_isForLootboxStore)
            {
                m_levelSelectUI.TriggerShowLootboxes();
            }

            base.TriggerDismiss();

            OnDialogResult.SafeInvoke(this, true);
        }

        /// <summary>
        /// Ignored unless IsRevealed is true; otherwise a back press counts as a close and reports
        /// false.
        /// </summary>
        protected override void OnBackButtonPressed()
        {
            if (IsRevealed())
            {
                TriggerDismiss();
            }
        }

        #endregion

        #region private utility methods

        /// <summary>
        /// Throws for any rarity other than Common, Rare or Epic.
        /// </summary>
        private Sprite GetPanelForRarity(SpecialOfferItemRarity rarity)
        {
            switch (rarity)
            {
                case SpecialOfferItemRarity.Common:
                    return m_IconCommon;

                case SpecialOfferItemRarity.Rare:
                    return m_IconRare;

                case SpecialOfferItemRarity.Epic:
                    return m_IconEpic;

                default:
                    throw new UnityException("Unexpected 'rarity' value");
            }
        }

        /// <summary>
        /// Returns null for unmapped types instead of throwing, leaving the element's image without
        /// a sprite.
        /// </summary>
        private Sprite GetSpriteForItemType(IAPType type)
        {
            Sprite sprite = null;
            m_ItemTypeToSpriteMap.TryGetValue(type, out sprite);
            return sprite;
        }

        #endregion
    }
}
