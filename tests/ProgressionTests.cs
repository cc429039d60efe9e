using CoreFramework;
using MoreMountains.CorgiEngine;
using TabTale.Plugins.PSDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Goth.Tests
{
    /// <summary>
    /// Saves surviving a restart, completing a level, each level played through the Level scene
    /// as LevelTests plays it (characters are driven from the map: MapTests).
    /// </summary>
    public sealed class ProgressionTests
    {
        private const string k_player = "DefaultPlayerBank";

        [Fact]
        public void ProgressionHotelSettingsEncountersLootBoxAdsAndEnergyDataSurviveARestart()
        {
            GameHost host = LevelTests.Boot();
            ProgressionService progression = GameHost.Service<ProgressionService>();
            HotelDataService hotel = GameHost.Service<HotelDataService>();
            GothSettingsService settings = GameHost.Service<SettingsService>() as GothSettingsService;
            AdsService ads = GameHost.Service<AdsService>();
            LootBoxService lootBoxes = GameHost.Service<LootBoxService>();

            // A minute of level 5 with Hank (his zone-1 free run is used), ended at the end
            // checkpoint; the success screen's Quit goes to the map.
            GameHost.OnSceneLoad("LevelSelect", MapTests.PlaceMapScene);
            PlayLevel(host, 5, PlayerType.Hank);
            host.Frames(600, 0.1f);
            GameHost.Press(Complete(host), "Buttons/Quit");
            Assert.True(host.RunUntil(() => SceneManager.GetActiveScene().name == "LevelSelect" && GameHost.Service<SceneService>().CurrentState == SceneService.State.Idle));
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
            // The level last entered, where the map opens, is kept too.
            Assert.Equal(5, progression.ProgressionData.m_lastEnteredLevel);
        }

        [Fact]
        public void AWorseReplayKeepsTheBestsAndPaysNoUniqueTwice()
        {
            GameHost host = LevelTests.Boot();
            ProgressionService progression = GameHost.Service<ProgressionService>();
            BankService bank = GameHost.Service<BankService>();

            // Level 9 in 50 seconds, its wolf pup (500 points) and two coins (10 each) picked.
            PlayLevel(host, 9);
            host.Frames(500, 0.1f);
            PickWolfPup();
            PickCoin();
            PickCoin();
            Complete(host);
            Assert.Equal(1, bank.GetBalance("WolfPup", k_player));
            int grind = bank.GetBalance("Grind", k_player);

            // Played again (the Level scene reloaded): slower, a lower score, the same wolf pup
            // and one coin.
            PlayLevel(host, 9, reload: true);
            host.Frames(1100, 0.1f);
            PickWolfPup();
            PickCoin();
            Complete(host);

            ProgressionLevelData level = progression.ProgressionData.m_levelData[9];
            Assert.Equal(520, level.m_score);
            Assert.InRange(level.m_fastestTime, 49f, 51f);
            Assert.True(level.m_wolfPup);
            Assert.Equal(1, level.m_stars);
            Assert.Equal(1, progression.GetTotalStars());
            Assert.Equal(1, progression.GetUserLevel());
            Assert.Equal(1, bank.GetBalance("WolfPup", k_player));
            Assert.Equal(grind + 1, bank.GetBalance("Grind", k_player));
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void TheNextZoneUnlocksOnlyWithTheZonesLastLevelAndThreeOfItsFiveWolfPups()
        {
            GameHost host = LevelTests.Boot();
            ProgressionService progression = GameHost.Service<ProgressionService>();
            // The boost tutorials (levels 6, 11 and 15) have been seen.
            foreach (string tutorial in new[] { "TutorialBoostHP", "TutorialBoostHoover", "TutorialBoostSeeker" })
            {
                GameHost.Service<FirstEncounterService>().SetEncountered(tutorial);
            }
            // Zone 1: levels 1-16, then the character levels 17-19; pups on 3, 6, 9, 12 and 15.
            for (int levelNumber = 1; levelNumber <= 16; levelNumber++)
            {
                Assert.True(progression.IsLevelUnlocked(levelNumber));
                PlayLevel(host, levelNumber, reload: levelNumber > 1);
                if (levelNumber == 3 || levelNumber == 6)
                {
                    PickWolfPup();
                }
                Complete(host);
            }
            Assert.True(progression.IsLevelUnlocked(17));
            Assert.False(progression.IsZoneUnlocked(2));
            Assert.False(progression.IsLevelUnlocked(20));
            Assert.Equal(9, progression.GetNextLevelInGlobalProgression());

            PlayLevel(host, 9, reload: true);
            PickWolfPup();
            Complete(host);

            Assert.True(progression.IsZoneUnlocked(2));
            Assert.True(progression.IsLevelUnlocked(20));
            Assert.False(progression.IsLevelUnlocked(21));
            Assert.Equal(20, progression.GetNextLevelInGlobalProgression());
            Assert.Equal(16, progression.GetUserLevel());
            Assert.Empty(host.m_errors);
        }

        // ---- helpers: what physics and the player do in the level ----

        /// <summary>The player touches the level's wolf pup, as physics would report it.</summary>
        private static void PickWolfPup()
        {
            Object.FindObjectOfType<WolfPupPickable>().OnTriggerEnter2D(LevelManager.Instance.Player.GetComponent<Collider2D>());
        }

        /// <summary>A coin an enemy dropped from the level's pool is picked up.</summary>
        private static void PickCoin()
        {
            Character player = LevelManager.Instance.Player;
            PooledItem coin = GameHost.Service<PooledObjectsService>().SpawnObject("LevelCollectibles", "CoinL", player.transform.position);
            coin.m_gameObject.GetComponent<GothPickable>().OnTriggerEnter2D(player.GetComponent<Collider2D>());
        }

        /// <summary>
        /// The map's Play of a zone-1 level (with <paramref name="reload"/>, the Level scene
        /// loaded again); where the boost selection is offered, Play is pressed with no boost.
        /// </summary>
        private static void PlayLevel(GameHost host, int levelNumber, PlayerType playerType = PlayerType.Mavis, bool reload = false)
        {
            int plays = LevelTests.Plays();
            BoostSelectionView boosts = LevelTests.Play(host, 1, levelNumber, playerType, reload).BoostSelectionUIController;
            if (boosts.gameObject.activeSelf)
            {
                GameHost.Press(boosts, "Play");
                Assert.True(host.RunUntil(() => LevelTests.Plays() > plays));
            }
        }

        /// <summary>
        /// The player reaches the end checkpoint; runs until the success screen offers its buttons.
        /// </summary>
        private static SuccessUIView Complete(GameHost host)
        {
            SuccessUIView success = Object.FindObjectOfType<LevelUIController>().gameObject.GetComponentInChildren<SuccessUIView>(true);
            Object.FindObjectOfType<EndLevelCheckpoint>().TriggerButtonAction();
            Assert.True(host.RunUntil(() => success.gameObject.activeSelf && success.transform.Find("Buttons").gameObject.activeSelf));
            return success;
        }
    }
}
