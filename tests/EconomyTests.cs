using System;
using System.Collections.Generic;
using System.Xml;
using CoreFramework;
using TabTale.Plugins.PSDK;
using Xunit;

namespace Goth.Tests
{
    /// <summary>
    /// Jobs 3 and 7 of issue 8: energy and loot boxes (revives and boosts: LevelTests).
    /// </summary>
    public sealed class EconomyTests
    {
        private const string k_player = "DefaultPlayerBank";

        [Fact]
        public void EnergyRegeneratesToTheMaximumOrIsInfinite()
        {
            GameHost host = GameHost.Boot();
            GothEnergyService energy = GameHost.Service<EnergyService>() as GothEnergyService;
            BankAccount account = GameHost.Service<BankService>().GetAccount(k_player);
            Assert.Equal(5, account.GetBalance("Energy"));
            Assert.Equal(5, account.GetMaximumBalance("Energy"));
            Assert.False(energy.Regenerating);

            // Two spent (the map's Play, MapTests); one unit comes back every 900 seconds, never
            // past the maximum.
            account.Withdraw("Energy", 2);
            Assert.True(energy.Regenerating);
            Assert.InRange(energy.GetNextRefreshTime().TotalSeconds, 840, 900);
            MoveEnergyClock(energy, "RegenerationStarted", -1350);
            host.Frames(1);
            Assert.Equal(4, account.GetBalance("Energy"));
            Assert.InRange(energy.GetNextRefreshTime().TotalSeconds, 400, 450);
            MoveEnergyClock(energy, "RegenerationStarted", -9000);
            host.Frames(1);
            Assert.Equal(5, account.GetBalance("Energy"));
            Assert.False(energy.Regenerating);

            // Infinite energy (a store pack or a loot box): a level can start with none left.
            account.Withdraw("Energy", 5);
            Assert.False(energy.CanPlayLevel(12, out bool freeLevel));
            energy.SetInfiniteEnergyEnd(3600);
            Assert.True(energy.IsInfinite());
            Assert.True(energy.CanPlayLevel(12, out freeLevel));
            MoveEnergyClock(energy, "InfiniteEnergyEnd", -3601);
            Assert.False(energy.IsInfinite());
            Assert.Equal(TimeSpan.Zero, energy.GetInfiniteEnergyTimeRemaining());
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void KeyAndPremiumBoxesArePaidAndRolledIntoTheBankAndTheTimedBoxRegenerates()
        {
            GameHost host = GameHost.Boot();
            // The map scene builds the dialogs (LevelSelectLocalDirector) before its loot box store opens.
            (GameHost.Service<DialogService>() as GothDialogService).CreateDialogObjects();
            LootBoxService boxes = GameHost.Service<LootBoxService>();
            EnergyService energy = GameHost.Service<EnergyService>();
            BankAccount account = GameHost.Service<BankService>().GetAccount(k_player);

            // LootBoxStoreController.OnOpenKeyBox with the key a level paid in.
            account.Deposit("LootBoxKey", 1);
            Dictionary<string, int> before = Balances(account);
            LootBoxContentsData item = NextRoll(LootBoxService.k_keyLootBoxKey, 3);
            Assert.True(account.CanAfford("LootBoxKey", boxes.m_keyCost));
            boxes.RewardKeyLootBox();
            account.Withdraw("LootBoxKey", boxes.m_keyCost);
            AssertRolledIntoBank(account, energy, item, before, "LootBoxKey", 1);

            // LootBoxStoreController.OnOpenPremiumBox.
            before = Balances(account);
            item = NextRoll(LootBoxService.k_keyLootBoxPremium, 5);
            Assert.True(account.CanAfford("Premium", boxes.m_premiumCost));
            boxes.RewardPremiumLootBox();
            account.Withdraw("Premium", boxes.m_premiumCost);
            AssertRolledIntoBank(account, energy, item, before, "Premium", 5);

            // The timed box: a watched rewarded ad opens it (OnWatchAd, OnAdComplete, OpenTimedBox)
            // and its four-hour timer starts.
            PsdkTestControls.SetRewardedAdsReady(true);
            host.Frames(1);
            Assert.True(boxes.IsTimeBoxReady());
            before = Balances(account);
            item = NextRoll(LootBoxService.k_keyLootBoxTimed, 7);
            GameHost.Service<AdsService>().ShowRewardedAd(AdsService.AdType.LootBox, success =>
            {
                if (success && boxes.IsTimeBoxReady())
                {
                    boxes.RewardTimedLootBox();
                }
            });
            Assert.True(host.RunUntil(() => !boxes.IsTimeBoxReady()));
            AssertRolledIntoBank(account, energy, item, before, null, 0);
            Assert.InRange(boxes.GetNextRefreshTime().TotalSeconds, 14340, 14400);

            var state = (Dictionary<string, object>)boxes.Serialize();
            DateTime end = XmlConvert.ToDateTime((string)state["TimeRegenStarted"], XmlDateTimeSerializationMode.Utc);
            state["TimeRegenStarted"] = XmlConvert.ToString(end.AddSeconds(-14400), XmlDateTimeSerializationMode.Utc);
            boxes.Deserialize(state);
            host.Frames(1);
            Assert.True(boxes.IsTimeBoxReady());
            Assert.Equal(TimeSpan.Zero, boxes.GetNextRefreshTime());
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void LootBoxRollsFollowTheBoxWeights()
        {
            GameHost.Boot();
            LootBoxData box = GameHost.Service<MetadataService>().GetLoader<LootBoxData>().GetItem(LootBoxService.k_keyLootBoxKey);
            float totalWeight = 0f;
            var rolls = new Dictionary<LootBoxContentsData, int>();
            foreach (LootBoxContentsData content in box.m_contents)
            {
                totalWeight += content.m_weight;
                rolls[content] = 0;
            }
            UnityEngine.Random.InitState(11);
            const int k_rolls = 13000;
            for (int i = 0; i < k_rolls; i++)
            {
                rolls[box.GetRandomizedItem()]++;
            }
            foreach (LootBoxContentsData content in box.m_contents)
            {
                Assert.InRange(rolls[content] / (float)k_rolls, content.m_weight / totalWeight - 0.02f, content.m_weight / totalWeight + 0.02f);
            }
        }

        // ---- helpers: what the game's controllers do ----

        /// <summary>
        /// Time passes for the energy service: one of its saved UTC times (what it reloads on the
        /// next start) moves by the given seconds.
        /// </summary>
        internal static void MoveEnergyClock(EnergyService energy, string key, double seconds)
        {
            var state = (Dictionary<string, object>)energy.Serialize();
            DateTime time = XmlConvert.ToDateTime((string)state[key], XmlDateTimeSerializationMode.RoundtripKind);
            state[key] = XmlConvert.ToString(time.AddSeconds(seconds), XmlDateTimeSerializationMode.RoundtripKind);
            energy.Deserialize(state);
        }

        /// <summary>
        /// The item the box's next roll gives: the engine's generator is seeded, the roll taken,
        /// and the generator seeded again so that the game's own roll repeats it.
        /// </summary>
        private static LootBoxContentsData NextRoll(string boxID, int seed)
        {
            LootBoxData box = GameHost.Service<MetadataService>().GetLoader<LootBoxData>().GetItem(boxID);
            UnityEngine.Random.InitState(seed);
            LootBoxContentsData item = box.GetRandomizedItem();
            UnityEngine.Random.InitState(seed);
            return item;
        }

        private static readonly Dictionary<LootBoxData.LootBoxItem, string> k_itemCurrencies = new Dictionary<LootBoxData.LootBoxItem, string>
        {
            { LootBoxData.LootBoxItem.Grind, "Grind" },
            { LootBoxData.LootBoxItem.Premium, "Premium" },
            { LootBoxData.LootBoxItem.BoostHealth, "HP" },
            { LootBoxData.LootBoxItem.BoostHoover, "Hoover" },
            { LootBoxData.LootBoxItem.BoostSeeker, "Seeker" },
            { LootBoxData.LootBoxItem.Energy, "Energy" },
            { LootBoxData.LootBoxItem.Key, "LootBoxKey" },
        };

        private static Dictionary<string, int> Balances(BankAccount account)
        {
            var balances = new Dictionary<string, int>();
            foreach (string currency in k_itemCurrencies.Values)
            {
                balances[currency] = account.GetBalance(currency);
            }
            return balances;
        }

        /// <summary>
        /// The rolled item was paid in (up to the currency's maximum) or made energy infinite,
        /// the box's price was taken, and nothing else changed.
        /// </summary>
        private static void AssertRolledIntoBank(BankAccount account, EnergyService energy, LootBoxContentsData item, Dictionary<string, int> before, string costCurrency, int cost)
        {
            var expected = new Dictionary<string, int>(before);
            if (item.m_itemType == LootBoxData.LootBoxItem.InfiniteEnergy)
            {
                Assert.InRange(energy.GetInfiniteEnergyTimeRemaining().TotalSeconds, item.m_count - 10, item.m_count);
            }
            else
            {
                string currency = k_itemCurrencies[item.m_itemType];
                expected[currency] = Math.Min(expected[currency] + item.m_count, account.GetMaximumBalance(currency));
            }
            if (costCurrency != null)
            {
                expected[costCurrency] -= cost;
            }
            Assert.Equal(expected, Balances(account));
        }
    }
}
