/*
 * Drives the game's meta systems end to end through GameHost. Each test boots the game, triggers a
 * feature through its service, and then advances frames with Frames or RunUntil until the expected
 * UI or state appears. Every test ends by asserting that host.m_errors stayed empty.
 * BootWithDialogs, Shown and Hidden come from StoreHotelTests, and Restart is used to check what
 * survives a reload. PsdkTestControls sets readiness flags, raises SDK responses and records
 * calls, so the tests can count them. The private helpers only read state back out of services and
 * Unity objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using CoreFramework;
using CoreFramework.Json;
using MoreMountains.CorgiEngine;
using TabTale.Plugins.PSDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Xunit;

namespace Goth.Tests
{
    /// <summary>
    /// Settings, tutorials, rate-us, ads and the A/B group, scene switching.
    /// </summary>
    public sealed class MetaTests
    {
        /// <summary>
        /// Pressing Music and Sound is expected to turn both channels off, and pressing
        /// ControlsJoystick to switch the controls. The test checks both the live volumes and the
        /// fields that GothSettingsService keeps for saving.
        /// </summary>
        [Fact]
        public void SettingsAreSavedAndMuteTheirChannels()
        {
            GameHost host = StoreHotelTests.BootWithDialogs();
            // The map music has to be playing before the dialog opens, so that Volume finds a live
            // source to read.
            PlayMusicAsTheMapDoes();
            ((GothDialogService)GameHost.Service<DialogService>()).PushSettingsDialog();
            SettingsDialog dialog = StoreHotelTests.Shown<SettingsDialog>(host);
            // Shows that the later zero is a change made by the Music press, not a level that was
            // already zero.
            Assert.True(Volume("SagaMapMusic") > 0f);
            GameHost.Press(dialog, "Music");
            GameHost.Press(dialog, "Sound");
            GameHost.Press(dialog, "ControlsJoystick");

            // Choosing the joystick is expected to clear the arrows toggle, so the two control
            // toggles act as a pair.
            Assert.False(Toggle(dialog, "ControlsArrows").GetToggleState());
            Assert.Equal(0f, Volume("SagaMapMusic"));
            AssertSaved(false, false, InputManager.MovementControls.Joystick);
            // A sound started after Sound was switched off must also come out at zero, so the
            // setting applies to new sources and not only to ones already playing.
            GameHost.Service<AudioService>().Play2DSound("SwitchClick");
            Assert.Equal(0f, Volume("SwitchClick"));
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void TutorialCommandsRunInOrderAndMarkTheTutorialEncountered()
        {
            GameHost host = StoreHotelTests.BootWithDialogs();
            FirstEncounterService encounters = GameHost.Service<FirstEncounterService>();
            BankService bank = GameHost.Service<BankService>();
            // At each RefreshBoostUI notification the observer records the HP balance, or -1 if
            // the tutorial was already marked encountered. The expected list { 1 } therefore means
            // one refresh, with HP at 1 and before TutorialComplete ran.
            var boostUIRefreshes = new List<int>();
            GameHost.Service<NotificationService>().AddObserver(GothNotifications.k_tutorialRefreshBoostUI,
                notification => boostUIRefreshes.Add(encounters.IsEncountered("TutorialBoostHP") ? -1 : bank.GetBalance("HP")));

            // Dialog, the free boost, then RefreshBoostUI, then TutorialComplete: the dialog holds
            // the rest back.
            GameHost.Service<TutorialService>().TriggerTutorial("TutorialBoostHP");
            // Five frames are enough for the trigger to spawn the character dialog, while the
            // commands queued behind it have not run: no refresh yet and no encountered flag.
            host.Frames(5);
            CharacterDialog line = Object.FindObjectOfType<CharacterDialog>();
            Assert.NotNull(line);
            Assert.Empty(boostUIRefreshes);
            Assert.False(encounters.IsEncountered("TutorialBoostHP"));

            // After 30 more frames the Panel press closes the line. The following five frames let
            // the held-back commands run, the boost refresh first and then the completion.
            host.Frames(30);
            GameHost.Press(line, "Panel");
            host.Frames(5);
            Assert.Equal(new[] { 1 }, boostUIRefreshes);
            Assert.True(encounters.IsEncountered("TutorialBoostHP"));
            Assert.Null(Object.FindObjectOfType<CharacterDialog>());
            Assert.Empty(host.m_errors);
        }

        /// <summary>
        /// Rate-us must be refused while a tutorial command is processing, shown through
        /// RateUsDialog afterwards, and then refused across a restart. It is offered again only
        /// once the saved last_rate_us_date is a day old.
        /// </summary>
        [Fact]
        public void RateUsIsOfferedAtMostOnceADay()
        {
            GameHost host = StoreHotelTests.BootWithDialogs();
            PsdkTestControls.SetShouldShowRateUs(true);
            RateService rate = GameHost.Service<RateService>();
            Assert.True(rate.ShouldShowRateUs());

            // Not while a tutorial's last command is still running.
            var commands = GameHost.Service<CommandProcessingService<TutorialCommandProcessor>>();
            // A single one-second Wait command keeps IsCommandBeingProcessed true for long enough
            // to try the offer while it runs.
            commands.QueueCommands(JsonWrapper.Parse("[{\"Type\":\"Wait\",\"Parameters\":{\"Delay\":1.0}}]").AsListOfSerializables<Command>());
            host.Frames(1);
            rate.TryShowRateUs();
            // Still true: the refused attempt did not use up the day's offer.
            Assert.True(rate.ShouldShowRateUs());
            Assert.True(host.RunUntil(() => !commands.IsCommandBeingProcessed()));

            // The map asks, then shows it; the dialog's "later" closes it.
            rate.TryShowRateUs();
            RateUsDialog dialog = StoreHotelTests.Shown<RateUsDialog>(host);
            GameHost.Press(dialog, "LaterButton");
            StoreHotelTests.Hidden(host, dialog);
            Assert.False(rate.ShouldShowRateUs());

            host.Restart();
            // The SDK flag is set again after Restart, so the saved date is the only thing that
            // can still refuse the offer.
            PsdkTestControls.SetShouldShowRateUs(true);
            Assert.False(GameHost.Service<RateService>().ShouldShowRateUs());

            // A day later (the date the game saved is yesterday's), it is offered again.
            PlayerPrefs.SetString("last_rate_us_date", DateTime.Today.AddDays(-1).ToString());
            host.Restart();
            PsdkTestControls.SetShouldShowRateUs(true);
            Assert.True(GameHost.Service<RateService>().ShouldShowRateUs());
            Assert.Empty(host.m_errors);
        }

        /// <summary>
        /// A rewarded stamina-refill ad starts a cooldown that is stored as a round-trip XML date
        /// under StaminaRefillCooldown in the service's serialized dictionary. The test reads that
        /// string to check the cooldown's length. It then writes a past time and deserializes it,
        /// to end the cooldown without waiting.
        /// </summary>
        [Fact]
        public void RewardedAdCooldownRefusesASecondAdAndEndsAfterItsTime()
        {
            GameHost host = GameHost.Boot();
            // Two frames let the service pick up the ready flag before the ad is requested.
            PsdkTestControls.SetRewardedAdsReady(true);
            host.Frames(2);
            AdsService ads = GameHost.Service<AdsService>();
            bool? rewarded = null;
            // The callback sets rewarded, so null means "not answered yet", and RunUntil waits
            // until it is set.
            ads.ShowRewardedAd(AdsService.AdType.RefillStamina, result => rewarded = result);
            Assert.True(host.RunUntil(() => rewarded != null));
            Assert.True(rewarded);

            // AdsData gives the stamina refill ad 1800 s; a second ad is refused meanwhile.
            DateTime cooldownEnd = CooldownEnd(ads);
            // With 1800 s starting from the first ad, the remaining time must lie between 1740 and
            // 1800 s. That leaves up to 60 s for the frames and code run since the cooldown began.
            Assert.InRange((cooldownEnd - DateTime.UtcNow).TotalSeconds, 1740, 1800);
            rewarded = null;
            ads.ShowRewardedAd(AdsService.AdType.RefillStamina, result => rewarded = result);
            // The refusal arrives synchronously, so rewarded is already false without advancing
            // any frames. The SDK show count stays at 1.
            Assert.False(rewarded);
            Assert.Equal(1, PsdkTestControls.RewardedAdShowCalls);

            Assert.True(ads.IsAdTypeRegenerating(AdsService.AdType.RefillStamina));

            // Loaded once the saved end time has passed, the ad is available again.
            var data = (Dictionary<string, object>)ads.Serialize();
            // RoundtripKind keeps the UTC kind in the string, so the saved end is compared in the
            // same kind that CooldownEnd reads back.
            data["StaminaRefillCooldown"] = XmlConvert.ToString(DateTime.UtcNow.AddSeconds(-1), XmlDateTimeSerializationMode.RoundtripKind);
            ads.Deserialize(data);
            Assert.False(ads.IsAdTypeRegenerating(AdsService.AdType.RefillStamina));
            Assert.Empty(host.m_errors);
        }

        /// <summary>
        /// Boot sends exactly one needGLD request, and before any answer the energy cap is 5.
        /// Answering B with energyMechanismB raises the cap to 10. After Restart a different
        /// answer, C, must leave the cap at 10, so the first group is the one that persists.
        /// </summary>
        [Fact]
        public void EngagementAnswerPicksTheGroupsConfigsAndTheFirstAnswerStays()
        {
            GameHost host = GameHost.Boot();
            Assert.Equal("needGLD", PsdkTestControls.EngagementRequests.Single().DecisionPoint);
            Assert.Equal(5, MaximumEnergy());

            PsdkTestControls.RaiseEngagementResponse("needGLD", EngagementAnswer("energyMechanismB", "B"));
            // Two frames let the response be handled before EngagementState is read.
            host.Frames(2);
            Assert.Equal("energyMechanismB", EngagementState.GldVersion);
            Assert.False(EngagementState.ShouldExcludeUser());
            Assert.Equal(10, MaximumEnergy());

            host.Restart();
            PsdkTestControls.RaiseEngagementResponse("needGLD", EngagementAnswer("energyMechanismC", "C"));
            host.Frames(2);
            Assert.Equal(10, MaximumEnergy());
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void SceneSwitchRunsTheTransitionAndInitialisesTheNewScenesDirector()
        {
            GameHost host = StoreHotelTests.BootWithDialogs();
            // The engine's part: the Landing scene holds its director.
            LandingLocalDirector director = null;
            // The handler adds the Landing director whenever a scene named Landing loads. director
            // stays null until then, so the IsReady check below fails if Landing never loaded.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name == "Landing")
                {
                    director = new GameObject("LandingLocalDirector").AddComponent<LandingLocalDirector>();
                }
            };
            GothSceneService scenes = (GothSceneService)GameHost.Service<SceneService>();
            // The interstitial location is marked ready and set as the location string, so that
            // the transition shows it. The later check expects exactly one show for it.
            PsdkTestControls.SetLocationReady("interstitial", true);
            scenes.SetLocationString("interstitial");

            scenes.SwitchToScene("Landing");
            host.Frames(2);
            // Two frames in, the switch is under way but Splash is still the active scene, so the
            // load waits on the transition.
            Assert.True(scenes.IsTransitioning());
            Assert.Equal("Splash", SceneManager.GetActiveScene().name);

            // By HidingTransition the Landing scene is active and its director has been
            // initialised.
            Assert.True(host.RunUntil(() => scenes.CurrentState == SceneService.State.HidingTransition));
            Assert.Equal("Landing", SceneManager.GetActiveScene().name);
            Assert.True(director.IsReady());
            Assert.Equal(new[] { "interstitial" }, PsdkTestControls.LocationShowCalls.Where(location => location == "interstitial"));
            Assert.True(host.RunUntil(() => scenes.CurrentState == SceneService.State.Idle));
            Assert.False(scenes.IsTransitioning());
            Assert.Empty(host.m_errors);
        }

        // ---- helpers ----

        private static DateTime CooldownEnd(AdsService ads)
        {
            // Reads the cooldown end back from Serialize and parses it with RoundtripKind, which
            // keeps the UTC kind the service wrote.
            var data = (Dictionary<string, object>)ads.Serialize();
            return XmlConvert.ToDateTime((string)data["StaminaRefillCooldown"], XmlDateTimeSerializationMode.RoundtripKind);
        }

        private static Dictionary<string, object> EngagementAnswer(string gldVersion, string variant)
        {
            // Builds the two parts the test reads back: the variant name under eventParams, and
            // the gldVersion under parameters, which EngagementState.GldVersion is expected to
            // report.
            return new Dictionary<string, object>
            {
                { "eventParams", new Dictionary<string, object> { { "responseVariantName", variant } } },
                { "parameters", new Dictionary<string, object> { { "gldVersion", gldVersion } } },
            };
        }

        private static int MaximumEnergy()
        {
            // The cap is read from the Energy account of DefaultPlayerBank, where the group's
            // energy config is checked.
            return GameHost.Service<BankService>().GetAccount("DefaultPlayerBank").GetMaximumBalance("Energy");
        }

        private static void AssertSaved(bool music, bool sfx, InputManager.MovementControls controls)
        {
            GothSettingsService settings = GameHost.Service<GothSettingsService>();
            // Comparing a single tuple makes one failure report all three saved values together.
            Assert.Equal((music, sfx, controls), (settings.m_musicEnabled, settings.m_sfxEnabled, settings.m_movementControls));
        }

        private static void PlayMusicAsTheMapDoes()
        {
            AudioService audio = GameHost.Service<AudioService>();
            // The LevelSelect audio bank is loaded first, so the SagaMapMusic sound id can be
            // played.
            audio.LoadAudioBank("LevelSelect");
            audio.Play2DSound("SagaMapMusic");
        }

        /// <summary>The volume of the engine's audio source given the sound's clip.</summary>
        private static float Volume(string soundId)
        {
            // Matches sources by clip name suffix. Single throws when no source, or more than one
            // source, has that clip, so each sound must be loaded exactly once when it is read.
            return Object.FindObjectsOfType<AudioSource>()
                .Single(source => source.clip != null && source.clip.name.EndsWith(soundId)).volume;
        }

        private static ToggleButtonUIView Toggle(SettingsDialog dialog, string name)
        {
            // Transform.Find with a plain name searches only direct children, so the toggle must
            // sit directly under the dialog.
            return dialog.transform.Find(name).GetComponent<ToggleButtonUIView>();
        }
    }
}
