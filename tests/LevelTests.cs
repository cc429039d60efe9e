using System.Linq;
using CoreFramework;
using MoreMountains.CorgiEngine;
using TabTale.Plugins.PSDK;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Goth.Tests
{
    /// <summary>
    /// The Level scene, from the map's Play to boost selection, success, death and revive, failure
    /// and pause, driven through LevelLocalDirector, LevelController and the level views; with the
    /// revive notification and the energy ad's retry.
    /// </summary>
    public sealed class LevelTests
    {
        private const string k_player = "DefaultPlayerBank";
        private const string k_level = "LevelAccount";

        [Fact]
        public void PlayBuildsTheLevelCameraPlayerAndLevelUIAndStartsPlaying()
        {
            GameHost host = Boot();
            LevelUIController ui = Play(host, 1, 5, PlayerType.Mavis);

            // The level, its checkpoints and the player at the first one, the camera on the player.
            Assert.StartsWith("Lobby05", Object.FindObjectOfType<LevelView>().name);
            Character player = LevelManager.Instance.Player;
            Assert.NotNull(player.GetComponent<MavisPlayerView>());
            Assert.IsType<GothInputManager>(player.LinkedInputManager);
            Assert.Equal(2, LevelManager.Instance.Checkpoints.Count);
            Assert.Equal(1, LevelManager.Instance.GetCurrentCheckpoint().Index);
            Assert.Equal(LevelManager.Instance.GetCurrentCheckpoint().transform.position, player.transform.position);
            Assert.Same(player.transform, Object.FindObjectOfType<LevelCameraController>().Target);
            // The level UI: the HUD filled in for the player, every screen built and hidden.
            Assert.Equal("3", Text(ui, "TopHUD/Health"));
            Assert.Equal("0", Text(ui, "TopHUD/Ammo"));
            Assert.NotNull(ui.transform.Find("TopHUD/AmmoIconMavis(Clone)"));
            Assert.False(ui.DeathUIController.gameObject.activeSelf);
            Assert.False(ui.FailedUIController.gameObject.activeSelf);
            Assert.False(ui.BoostSelectionUIController.gameObject.activeSelf);
            Assert.False(ui.gameObject.GetComponentInChildren<SuccessUIView>(true).gameObject.activeSelf);
            Assert.False(ui.gameObject.GetComponentInChildren<PauseScreenView>(true).gameObject.activeSelf);
            Assert.Equal(5, GameHost.Service<ProgressionService>().ProgressionData.m_lastEnteredLevel);
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void ABoostIsBoughtWithPremiumOrTheStoreOpensAndPlaySpendsItAndCreatesTheBoost()
        {
            GameHost host = Boot();
            BankAccount account = GameHost.Service<BankService>().GetAccount(k_player);
            account.Withdraw("Premium", account.GetBalance("Premium"));
            // Level 15 unlocks the Seeker boost; its tutorial has been seen.
            GameHost.Service<FirstEncounterService>().SetEncountered("TutorialBoostSeeker");
            LevelUIController ui = Play(host, 1, 15, PlayerType.Wendy);
            BoostSelectionView boosts = ui.BoostSelectionUIController;
            Assert.True(boosts.gameObject.activeSelf);
            BoostSelectionElementView seeker = boosts.GetComponentsInChildren<BoostSelectionElementView>().Single();
            Assert.Equal(BoostType.Seeker, seeker.BoostType);

            // Without premium the tap opens the store and buys nothing.
            GameHost.Press(seeker, "");
            Assert.True(GameHost.Service<IAPService>().IsStoreOpen());
            Assert.Equal(0, account.GetBalance("Seeker"));

            // With gems bought there, the tap buys one at its configured price.
            account.Deposit("Premium", 5);
            GameHost.Press(seeker, "");
            Assert.Equal(5 - BoosterConfig.GetPremiumCostForBoosterType(BoostType.Seeker), account.GetBalance("Premium"));
            Assert.Equal(1, account.GetBalance("Seeker"));

            // Play spends it and the Seeker and its bug go with the player.
            int plays = Plays();
            GameHost.Press(boosts, "Play");
            Assert.True(host.RunUntil(() => Plays() > plays && !boosts.gameObject.activeSelf));
            Assert.Equal(0, account.GetBalance("Seeker"));
            Assert.NotNull(LevelManager.Instance.Player.gameObject.GetComponentInChildren<SeekerComponent>());
            Assert.NotNull(Object.FindObjectOfType<SeekerView>());
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void TheEndCheckpointShowsTheLevelsProgressAndRewardsWhoseAdDoublesTheCoinsAndQuitGoesToTheMap()
        {
            GameHost host = Boot();
            // The success screen offers its double-coins ad when rewarded ads are ready.
            PsdkTestControls.SetRewardedAdsReady(true);
            BankService bank = GameHost.Service<BankService>();
            ProgressionService progression = GameHost.Service<ProgressionService>();
            int grind = bank.GetBalance("Grind", k_player);
            LevelUIController ui = Play(host, 1, 5, PlayerType.Hank);

            // Ten seconds of play, and a coin an enemy dropped from the level's pool is picked up.
            host.Frames(100, 0.1f);
            Character player = LevelManager.Instance.Player;
            PooledItem coin = GameHost.Service<PooledObjectsService>().SpawnObject("LevelCollectibles", "CoinL", player.transform.position);
            coin.m_gameObject.GetComponent<GothPickable>().OnTriggerEnter2D(player.GetComponent<Collider2D>());
            Assert.Equal(1, bank.GetBalance("Grind", k_level));

            Object.FindObjectOfType<EndLevelCheckpoint>().TriggerButtonAction();
            SuccessUIView success = ui.gameObject.GetComponentInChildren<SuccessUIView>(true);
            Assert.True(host.RunUntil(() => success.transform.Find("Buttons").gameObject.activeSelf));

            // The level's progress: the end and the time objectives met, not the score.
            ProgressionLevelData level = progression.ProgressionData.m_levelData[5];
            Assert.Equal(2, level.m_stars);
            Assert.Equal(10, level.m_score);
            Assert.InRange(level.m_fastestTime, 9.9f, 10.1f);
            Assert.Equal(2, progression.GetTotalStars());
            Assert.Equal(5, progression.GetLastPlayedLevel());
            Assert.True(progression.IsLevelUnlocked(6));
            Assert.False(progression.IsLevelUnlocked(7));
            // Its rewards, paid from the level account into the player bank and shown.
            Assert.Equal(grind + 1, bank.GetBalance("Grind", k_player));
            Assert.Equal(0, bank.GetBalance("Score", k_level));
            Assert.Equal("Level 5", Text(success, "SuccessUI/Title"));
            Assert.Equal("10", Text(success, "SuccessUI/ScoreTarget/Text"));
            Assert.Equal("1", Text(success, "SuccessUI/Stats/Coins"));

            // The double-coins ad pays the collected coins again.
            GameHost.Press(success, "Buttons/DoubleCoins");
            Assert.True(host.RunUntil(() => Text(success, "SuccessUI/Stats/Coins") == "2"));
            Assert.Equal(grind + 2, bank.GetBalance("Grind", k_player));
            Assert.False(success.transform.Find("Buttons/DoubleCoins").gameObject.activeSelf);

            // Quit asks for the map (whose own views are not the level's).
            GameHost.Press(success, "Buttons/Quit");
            Assert.True(host.RunUntil(() => SceneManager.GetActiveScene().name == "LevelSelect"));
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void DeathOffersARevivePaidWithPremiumOrAnAdAtTheCheckpointAndQuitLeadsToTheFailedScreensRetryAndQuit()
        {
            GameHost host = Boot();
            BankAccount account = GameHost.Service<BankService>().GetAccount(k_player);
            account.Withdraw("Premium", account.GetBalance("Premium") - 3);
            int revived = 0;
            GameHost.Service<NotificationService>().AddObserver(GothNotifications.k_playerRevived, notification => revived++);
            LevelUIController ui = Play(host, 4, 58, PlayerType.Pedro);
            DeathUIController death = ui.DeathUIController;
            Character player = LevelManager.Instance.Player;
            Vector3 checkpoint = player.transform.position;

            // Revives cost 3 premium, one more for each revive of the run, at most 7.
            GothDataService data = GameHost.Service<GothDataService>();
            Assert.Equal(new[] { 3, 4, 5, 6, 7, 7, 7 }, Enumerable.Range(0, 7).Select(data.GetReviveCost));

            // Killed away from the checkpoint: the first revive costs 3.
            player.transform.position += Vector3.right * 5f;
            Kill(host, ui);
            Assert.Equal("3", Text(death, "ReviveCost/Cost"));
            int plays = Plays();
            GameHost.Press(death, "Revive");
            Assert.True(host.RunUntil(() => Plays() > plays));
            Assert.Equal(0, account.GetBalance("Premium"));
            Assert.Equal(checkpoint, player.transform.position);
            Assert.Equal(3, player._health.CurrentHealth);
            Assert.Equal(1, revived);

            // The second costs 4, more than is left: the store opens and the offer stays up; a
            // watched rewarded ad pays for it instead.
            PsdkTestControls.SetRewardedAdsReady(true);
            host.Frames(1);
            Kill(host, ui);
            Assert.Equal("4", Text(death, "ReviveCost/Cost"));
            GameHost.Press(death, "Revive");
            Assert.True(GameHost.Service<IAPService>().IsStoreOpen());
            Assert.True(death.gameObject.activeSelf);
            plays = Plays();
            GameHost.Press(death, "WatchAd");
            Assert.True(host.RunUntil(() => Plays() > plays));
            Assert.Equal(0, account.GetBalance("Premium"));
            Assert.Equal(2, revived);

            // Quit: the failed screen, whose retry spends energy and reloads the level.
            Kill(host, ui);
            GameHost.Press(death, "Quit");
            Assert.True(host.RunUntil(() => ui.FailedUIController.gameObject.activeSelf));
            plays = Plays();
            GameHost.Press(ui.FailedUIController, "Retry");
            Assert.True(host.RunUntil(() => Plays() > plays));
            Assert.Equal(4, account.GetBalance("Energy"));
            Assert.NotSame(ui, Object.FindObjectOfType<LevelUIController>());

            // In the reloaded level, quitting the death and then the failed screen goes to the map.
            ui = Object.FindObjectOfType<LevelUIController>();
            Kill(host, ui);
            GameHost.Press(ui.DeathUIController, "Quit");
            Assert.True(host.RunUntil(() => ui.FailedUIController.gameObject.activeSelf));
            GameHost.Press(ui.FailedUIController, "Quit");
            Assert.True(host.RunUntil(() => SceneManager.GetActiveScene().name == "LevelSelect"));
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void TheWolfPupAndSkillsToolTipsAreEachShownAndDismissedInTurn()
        {
            GameHost host = Boot();
            Play(host, 1, 3, PlayerType.Mavis);
            ToolTipDialog tip = Object.FindObjectOfType<ToolTipDialog>();
            foreach (string shown in new[] { "A wolf pup is hiding", "Find the wolf pups hidden in this zone, up to level 16", "Mavis can double jump" })
            {
                Assert.True(host.RunUntil(() => tip.gameObject.activeSelf && Text(tip, "Text").Contains(shown), 300));
            }
            Assert.True(host.RunUntil(() => !tip.gameObject.activeSelf, 300));
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void LevelOnesTutorialShowsItsDialogWhenThePlayerEntersItsVolumeAndNotOnAReplay()
        {
            GameHost host = Boot();
            Play(host, 1, 1, PlayerType.Mavis);
            EnterTutorialVolume();
            Assert.True(host.RunUntil(() => Object.FindObjectOfType<CharacterDialog>() != null));
            host.TapThroughCharacterDialogs();
            Assert.True(GameHost.Service<FirstEncounterService>().IsEncountered("TutorialWalking"));
            Assert.Empty(host.m_errors);

            Play(host, 1, 1, PlayerType.Mavis, reload: true);
            EnterTutorialVolume();
            Assert.False(host.RunUntil(() => Object.FindObjectOfType<CharacterDialog>() != null, 60));
            Assert.Equal(new[] { "Tutorial has already been encountered: TutorialWalking" }, host.m_errors);
        }

        [Fact]
        public void TheJumpAndPhlegmballTutorialsOfOneSessionEachWaitForTheirButtonsTap()
        {
            GameHost host = Boot();
            Play(host, 1, 2, PlayerType.Mavis);
            EnterTutorialVolume();
            TapThroughToTheButton(host, "JumpButton");
            Assert.True(host.RunUntil(() => GameHost.Service<FirstEncounterService>().IsEncountered("TutorialJump")));

            // Later in the session a second tutorial waits for a tap, as its volume starts it.
            GameHost.Service<TutorialService>().TriggerTutorial("TutorialPhlegmball");
            TapThroughToTheButton(host, "ShootButton");
            Assert.True(host.RunUntil(() => GameHost.Service<FirstEncounterService>().IsEncountered("TutorialPhlegmball")));
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void TheWinCeremonyTestSceneShowsTheDevelopmentLevelsCeremony()
        {
            GameHost host = Boot();
            SuccessUIView view = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/Level/LevelSuccessContainer")).GetComponentInChildren<SuccessUIView>(true);
            GameHost.AddSceneComponent<WinCeremonyTestLocalDirector>(new GameObject("WinCeremonyTestLocalDirector"), ("m_view", view)).Initialise();

            Assert.True(host.RunUntil(() => Text(view, "SuccessUI/Title") == "Level 0"));
            host.Frames(150);
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void BackPausesAndThePauseScreenResumesRetriesAndQuits()
        {
            GameHost host = Boot();
            BankAccount account = GameHost.Service<BankService>().GetAccount(k_player);
            LevelUIController ui = Play(host, 1, 5, PlayerType.Mavis);
            PauseScreenView pause = ui.gameObject.GetComponentInChildren<PauseScreenView>(true);
            // The character's first-use tool tip goes by itself.
            Assert.True(host.RunUntil(() => !GameHost.Service<DialogService>().AreDialogsOpen()));

            host.PressBack();
            Assert.True(host.RunUntil(() => pause.gameObject.activeSelf));
            Assert.Equal(0f, Time.timeScale);
            GameHost.Press(pause, "Resume");
            Assert.True(host.RunUntil(() => !pause.gameObject.activeSelf));
            Assert.Equal(1f, Time.timeScale);

            // Retry: one energy, and the level loads again.
            host.PressBack();
            Assert.True(host.RunUntil(() => pause.gameObject.activeSelf));
            int plays = Plays();
            GameHost.Press(pause, "Retry");
            Assert.True(host.RunUntil(() => Plays() > plays));
            Assert.Equal(4, account.GetBalance("Energy"));
            Assert.NotSame(ui, Object.FindObjectOfType<LevelUIController>());

            // Quit: the level is abandoned for the map.
            pause = Object.FindObjectOfType<LevelUIController>().gameObject.GetComponentInChildren<PauseScreenView>(true);
            host.PressBack();
            Assert.True(host.RunUntil(() => pause.gameObject.activeSelf));
            GameHost.Press(pause, "Quit");
            Assert.True(host.RunUntil(() => SceneManager.GetActiveScene().name == "LevelSelect"));
            Assert.Contains(PsdkTestControls.LoggedEvents, e => e.Name == "missionAbandoned");
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void OutOfEnergyTheFailedScreensRetryReloadsTheLevelAfterTheEnergyAd()
        {
            GameHost host = Boot();
            BankAccount account = GameHost.Service<BankService>().GetAccount(k_player);
            account.Withdraw("Energy", account.GetBalance("Energy"));
            PsdkTestControls.SetRewardedAdsReady(true);
            LevelUIController ui = Play(host, 1, 5, PlayerType.Mavis);
            Kill(host, ui);
            GameHost.Press(ui.DeathUIController, "Quit");
            Assert.True(host.RunUntil(() => ui.FailedUIController.gameObject.activeSelf));

            GameHost.Press(ui.FailedUIController, "Retry");
            OutOfEnergyDialog dialog = StoreHotelTests.Shown<OutOfEnergyDialog>(host);
            int plays = Plays();
            GameHost.Press(dialog, "AdsButton");
            Assert.True(host.RunUntil(() => Plays() > plays));
            Assert.NotSame(ui, Object.FindObjectOfType<LevelUIController>());
            Assert.Equal(0, account.GetBalance("Energy"));
            Assert.Empty(host.m_errors);
        }

        // ---- the Level scene's part, the map's Play, and what physics and the player do ----

        /// <summary>
        /// Boots with the shared dialogs (the map builds them before Play), answers the consent
        /// form as the player does on the first start, and has the Level scene place its objects
        /// whenever it loads.
        /// </summary>
        internal static GameHost Boot()
        {
            GameHost host = StoreHotelTests.BootWithDialogs();
            GameHost.Press(StoreHotelTests.Shown<GdprConsentDialog>(host), "ConfirmButton");
            GameHost.OnSceneLoad("Level", PlaceLevelScene);
            return host;
        }

        /// <summary>
        /// What the Level scene holds: its director, and the level UI with the top HUD.
        /// </summary>
        private static void PlaceLevelScene()
        {
            new GameObject("LevelLocalDirector").AddComponent<LevelLocalDirector>();
            GameObject ui = new GameObject("LevelUI");
            GameObject hud = new GameObject("TopHUD");
            hud.transform.SetParent(ui.transform);
            TopHUDController topHUD = GameHost.AddSceneComponent<TopHUDController>(hud,
                ("m_topHUDContainer", hud.AddComponent<RectTransform>()),
                ("m_healthText", NewText(hud, "Health")), ("m_timeText", NewText(hud, "Time")), ("m_ammunitionText", NewText(hud, "Ammo")),
                ("m_debugButton", new GameObject("DebugButton")), ("m_containerAmmoIcon", hud.transform));
            GameHost.AddSceneComponent<LevelUIController>(ui, ("m_topHUD", topHUD));
        }

        private static TextMeshProUGUI NewText(GameObject parent, string name)
        {
            GameObject text = new GameObject(name);
            text.transform.SetParent(parent.transform);
            return text.AddComponent<TextMeshProUGUI>();
        }

        private static string Text(Component view, string path)
        {
            return view.transform.Find(path).GetComponent<TextMeshProUGUI>().text;
        }

        /// <summary>
        /// The map's Play (LevelSelectController.LoadLevel): the Level scene is switched to and
        /// its director initialised; runs until the level plays or offers its boosts. With
        /// <paramref name="reload"/> the Level scene already loaded is loaded again, as the
        /// level's retries do.
        /// </summary>
        internal static LevelUIController Play(GameHost host, int zoneNumber, int levelNumber, PlayerType playerType, bool reload = false)
        {
            int plays = Plays();
            GothSceneService scenes = (GothSceneService)GameHost.Service<SceneService>();
            scenes.SwitchToScene("Level", () =>
            {
                Object.FindObjectOfType<LevelLocalDirector>().Initialise(zoneNumber, levelNumber, playerType);
            }, allowSameScene: reload);
            Assert.True(host.RunUntil(() => scenes.CurrentState == SceneService.State.Idle && (Plays() > plays || Object.FindObjectOfType<BoostSelectionView>() != null)));
            return Object.FindObjectOfType<LevelUIController>();
        }

        /// <summary>The player enters the level's tutorial volume, as physics would report it.</summary>
        private static void EnterTutorialVolume()
        {
            Engine.SendTriggerEnter2D(Object.FindObjectOfType<TutorialTriggerVolume>().GetComponent<Collider2D>(), LevelManager.Instance.Player.GetComponent<Collider2D>());
        }

        /// <summary>The tutorial's lines are tapped through, then its highlighted button through the overlay.</summary>
        private static void TapThroughToTheButton(GameHost host, string button)
        {
            host.TapThroughCharacterDialogs();
            RectTransform target = (RectTransform)GameObject.Find(button).transform;
            ObjectHighlightInputCapture overlay = Object.FindObjectOfType<ObjectHighlightInputCapture>();
            overlay.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(target.position.x, target.position.y) });
            host.TapThroughCharacterDialogs();
        }

        /// <summary>
        /// The player killed as damage would; runs until the death screen shows.
        /// </summary>
        private static void Kill(GameHost host, LevelUIController ui)
        {
            LevelManager.Instance.Player._health.Kill();
            Assert.True(host.RunUntil(() => ui.DeathUIController.gameObject.activeSelf));
        }

        /// <summary>
        /// How many times a level has started or resumed play (LevelController.StartPlayingState
        /// reports missionStarted each time).
        /// </summary>
        internal static int Plays()
        {
            return PsdkTestControls.LoggedEvents.Count(e => e.Name == "missionStarted");
        }
    }
}
