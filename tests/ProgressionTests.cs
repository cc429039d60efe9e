using CoreFramework;
using MoreMountains.CorgiEngine;
using TabTale.Plugins.PSDK;
using UnityEngine;
using Xunit;

namespace Goth.Tests
{
    /// <summary>
    /// Jobs 1 and 2 of issue 8: saves surviving a restart, completing a level (job 5, characters, is
    /// driven from the map: MapTests).
    /// </summary>
    public sealed class ProgressionTests
    {
        private const string k_player = "DefaultPlayerBank";
        private const string k_level = "LevelAccount";

        [Fact]
        public void ProgressionHotelSettingsEncountersLootBoxAdsAndEnergyDataSurviveARestart()
        {
            GameHost host = GameHost.Boot();
            ProgressionService progression = GameHost.Service<ProgressionService>();
            HotelDataService hotel = GameHost.Service<HotelDataService>();
            GothSettingsService settings = GameHost.Service<SettingsService>() as GothSettingsService;
            AdsService ads = GameHost.Service<AdsService>();
            LootBoxService lootBoxes = GameHost.Service<LootBoxService>();

            LevelLocalDirector director = CreateLevelDirector(host, "Lobby05");
            PlayLevel(host, director, 60f);
            CompleteLevel(director, 5);
            progression.MarkCharacterUsedFreeRun(1, PlayerType.Hank);
            // HotelSceneController.CompleteRenovation
            hotel.HotelData.m_floors[0].m_rooms[1].m_decorLeft = 5;
            hotel.IncrementUniqueRenovations();
            hotel.Save();
            // SettingsDialog
            settings.EnableMusic(false);
            settings.SetMovementControls(InputManager.MovementControls.Joystick);
            GameHost.Service<FirstEncounterService>().SetEncountered("TutorialHotel1", true);
            // The out-of-energy dialog's rewarded ad, then the loot box store's timed box.
            PsdkTestControls.SetRewardedAdsReady(true);
            host.Frames(1);
            bool? adResult = null;
            ads.ShowRewardedAd(AdsService.AdType.RefillStamina, result => adResult = result);
            Assert.True(host.RunUntil(() => adResult.HasValue) && adResult.Value);
            (GameHost.Service<DialogService>() as GothDialogService).CreateDialogObjects();
            lootBoxes.RewardTimedLootBox();
            host.Frames(2);
            // Two level starts spend energy; the game is closed 1000 seconds after the first, so
            // one unit is due when it starts again.
            GameHost.Service<BankService>().Withdraw("Energy", 2);
            EconomyTests.MoveEnergyClock(GameHost.Service<EnergyService>(), "RegenerationStarted", -1000);
            Assert.Empty(host.m_errors);

            host.Restart();
            progression = GameHost.Service<ProgressionService>();
            hotel = GameHost.Service<HotelDataService>();
            settings = GameHost.Service<SettingsService>() as GothSettingsService;

            Assert.Empty(host.m_errors);
            Assert.InRange(progression.ProgressionData.m_levelData[5].m_fastestTime, 59f, 61f);
            Assert.Equal(progression.ProgressionData.m_levelData[5].m_stars, progression.GetTotalStars());
            Assert.Equal(1, progression.GetUserLevel());
            Assert.True(progression.HasCharacterUsedFreeRun(1, PlayerType.Hank));
            Assert.Equal(5, hotel.HotelData.m_floors[0].m_rooms[1].m_decorLeft);
            Assert.Equal(1, hotel.HotelData.m_numUniqueRenovations);
            Assert.False(settings.m_musicEnabled);
            Assert.Equal(InputManager.MovementControls.Joystick, settings.m_movementControls);
            Assert.True(GameHost.Service<FirstEncounterService>().IsEncountered("TutorialHotel1"));
            Assert.True(GameHost.Service<AdsService>().IsAdTypeRegenerating(AdsService.AdType.RefillStamina));
            Assert.False(GameHost.Service<LootBoxService>().IsTimeBoxReady());
            Assert.InRange(GameHost.Service<LootBoxService>().GetNextRefreshTime().TotalSeconds, 14000, 14400);
            Assert.Equal(4, GameHost.Service<BankService>().GetBalance("Energy"));
            Assert.True(GameHost.Service<EnergyService>().Regenerating);
            Assert.InRange(GameHost.Service<EnergyService>().GetNextRefreshTime().TotalSeconds, 700, 800);
        }

        [Fact]
        public void AWorseReplayKeepsTheBestsAndPaysNoUniqueTwice()
        {
            GameHost host = GameHost.Boot();
            ProgressionService progression = GameHost.Service<ProgressionService>();
            BankService bank = GameHost.Service<BankService>();
            LevelLocalDirector director = CreateLevelDirector(host, "Lobby05");
            PlayLevel(host, director, 50f, Pick("WolfPup"), Pick("Gem"));
            director.GetService<ScoreService>().AddScore(1000);
            CompleteLevel(director, 5);
            int premium = bank.GetBalance("Premium");
            int grind = bank.GetBalance("Grind");

            // The level is played again (the scene reloads): slower, a lower score, the same
            // uniques found again and one coin.
            Object.Destroy(director.gameObject);
            director = CreateLevelDirector(host, "Lobby05");
            PlayLevel(host, director, 110f, Pick("WolfPup"), Pick("Gem"), Pick("Coin"));
            CompleteLevel(director, 5);

            ProgressionLevelData level = progression.ProgressionData.m_levelData[5];
            Assert.Equal(1600, level.m_score);
            Assert.InRange(level.m_fastestTime, 49f, 51f);
            Assert.Equal(3, level.m_stars);
            Assert.Equal(3, progression.GetTotalStars());
            Assert.Equal(1, progression.GetUserLevel());
            Assert.Equal(premium, bank.GetBalance("Premium"));
            Assert.Equal(1, bank.GetBalance("WolfPup"));
            Assert.Equal(grind + Value("Coin"), bank.GetBalance("Grind"));
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void TheNextZoneUnlocksOnlyWithTheZonesLastLevelAndThreeOfItsFiveWolfPups()
        {
            GameHost host = GameHost.Boot();
            ProgressionService progression = GameHost.Service<ProgressionService>();
            LevelLocalDirector director = CreateLevelDirector(host, "Lobby01");
            // Zone 1: levels 1-16, then the character levels 17-19; pups on 3, 6, 9, 12 and 15.
            for (int levelNumber = 1; levelNumber <= 16; levelNumber++)
            {
                Assert.True(progression.IsLevelUnlocked(levelNumber));
                if (levelNumber == 3 || levelNumber == 6)
                {
                    GameHost.Service<BankService>().Deposit("WolfPup", 1, k_level);
                }
                CompleteLevel(director, levelNumber);
            }
            Assert.True(progression.IsLevelUnlocked(17));
            Assert.False(progression.IsZoneUnlocked(2));
            Assert.False(progression.IsLevelUnlocked(20));
            Assert.Equal(9, progression.GetNextLevelInGlobalProgression());

            GameHost.Service<BankService>().Deposit("WolfPup", 1, k_level);
            CompleteLevel(director, 9);

            Assert.True(progression.IsZoneUnlocked(2));
            Assert.True(progression.IsLevelUnlocked(20));
            Assert.False(progression.IsLevelUnlocked(21));
            Assert.Equal(20, progression.GetNextLevelInGlobalProgression());
            Assert.Equal(16, progression.GetUserLevel());
            Assert.Empty(host.m_errors);
        }

        // ---- helpers: what the Level scene and its pickups do ----

        /// <summary>
        /// The Level scene holds a LevelLocalDirector; it registers the level's services when the
        /// global director is ready. The objectives are added as LevelController.SetupServices
        /// does from the level's data.
        /// </summary>
        private static LevelLocalDirector CreateLevelDirector(GameHost host, string levelName)
        {
            LevelLocalDirector director = new GameObject("LevelLocalDirector").AddComponent<LevelLocalDirector>();
            host.Frames(2);
            LevelData data = GameHost.Service<MetadataService>().GetLoader<LevelData>().GetItem(levelName);
            ObjectivesService objectives = director.GetService<ObjectivesService>();
            if (data.m_objectiveEndLevel)
            {
                objectives.AddObjectiveEndLevel();
            }
            if (data.m_objectiveCollect > 0)
            {
                objectives.AddObjectiveCollect(data.m_objectiveCollect);
            }
            if (data.m_objectiveScore > 0)
            {
                objectives.AddObjectiveScore(data.m_objectiveScore);
            }
            if (data.m_objectiveTime > 0)
            {
                objectives.AddObjectiveTime(data.m_objectiveTime);
            }
            return director;
        }

        private static CollectibleData Pick(string collectibleID)
        {
            return GameHost.Service<MetadataService>().GetLoader<CollectibleData>().GetItem(collectibleID);
        }

        private static int Value(string collectibleID)
        {
            return Pick(collectibleID).m_currencyItem.m_value;
        }

        /// <summary>
        /// Playing: the level clock runs; each pickup is picked as GothPickable.Pick does it.
        /// </summary>
        private static void PlayLevel(GameHost host, LevelLocalDirector director, float seconds, params CollectibleData[] pickups)
        {
            LevelTimeService time = director.GetService<LevelTimeService>();
            time.Resume();
            host.Frames(Mathf.RoundToInt(seconds * 10f), 0.1f);
            foreach (CollectibleData data in pickups)
            {
                if (data.m_unique)
                {
                    director.GetService<CollectibleService>().SetUniqueCollected(data, "Lobby05_" + data.m_id);
                }
                if (data.m_currencyItem.m_value > 0)
                {
                    GameHost.Service<BankService>().Deposit(data.m_currencyItem, k_level);
                }
                director.GetService<ScoreService>().AddScore(data.m_score);
            }
            time.Pause();
        }

        /// <summary>
        /// LevelController.StartSuccessState.
        /// </summary>
        private static void CompleteLevel(LevelLocalDirector director, int levelNumber)
        {
            GameHost.Service<ProgressionService>().UpdateLevelProgression(director, levelNumber, director.GetService<ObjectivesService>().GetObjectives());
            director.GetService<CollectibleService>().ApplyRewards();
        }
    }
}
