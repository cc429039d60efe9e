using System;
using System.Collections.Generic;
using System.Xml;
using CoreFramework;
using Xunit;

namespace Goth.Tests
{
    /// <summary>
    /// Energy and loot boxes (revives and boosts: LevelTests; the loot
    /// box store opening the boxes: MapTests).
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

        // ---- helpers: time passing ----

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
    }
}
