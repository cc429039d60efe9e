/*
 * Each test drives the game through a GameHost: it boots, presses buttons by path or the back key,
 * switches scenes and runs frames. It then checks dialogs with StoreHotelTests.Shown and Hidden,
 * reads service state, and requires host.m_errors to stay empty. EnterTitle confirms consent
 * before it switches to Landing, and OpenSettings builds the shared dialog objects before it
 * pushes settings. Restart is used to check that an answer or setting outlives a new start.
 */
using System.Linq;

using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Goth.Tests
{
    /// <summary>
    /// The splash's age gate, the title's back button and music, consent and privacy, settings and
    /// restore: dialogs opened and closed by their buttons, the back key and their animation events.
    /// </summary>
    public sealed class DialogTests
    {
        [Fact]
        public void BackAtTheTitleAsksToQuitAndBackClosesTheQuestion()
        {
            GameHost host = EnterTitle();

            // After EnterTitle, the first back press raises the quit question instead of leaving
            // the title.
            host.PressBack();
            SingleButtonDialog question = StoreHotelTests.Shown<SingleButtonDialog>(host);
            Assert.Equal("Are you sure you want to quit?", question.transform.Find("Body").GetComponent<TextMeshProUGUI>().text);

            // A second back press closes the question, so no dialog is left open.
            host.PressBack();
            StoreHotelTests.Hidden(host, question);
            Assert.False(GameHost.Service<DialogService>().AreDialogsOpen());
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void LeavingTheTitleStopsItsMusicAndUnloadsItsBank()
        {
            GameHost host = EnterTitle();
            // Single throws unless exactly one playing source has a clip whose name ends with
            // SagaMapMusic.
            AudioSource music = Object.FindObjectsOfType<AudioSource>().Single(source => source.isPlaying && source.clip.name.EndsWith("SagaMapMusic"));

            host.SwitchTo("LevelSelect");
            // The source may be destroyed with the scene, and a destroyed object compares equal to
            // null, so this passes whether the music stopped or its source is gone.
            Assert.False(music != null && music.isPlaying);
            // Asking for the sound after leaving logs a warning naming its id, which shows that
            // its bank was unloaded.
            GameHost.Service<AudioService>().GetAudioAdaptersForSound("SagaMapMusic");
            Assert.Contains("No audio clips with id in bank: SagaMapMusic", host.m_warnings);
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void ConsentIsAskedUntilAnsweredAndPrivacySettingsLeadToForgetMe()
        {
            GameHost host = GameHost.Boot();
            GdprConsentDialog consent = StoreHotelTests.Shown<GdprConsentDialog>(host);
            // The body's "no thanks" link rejects, as the reject button does.
            TapFirstCharacter(consent.transform.Find("Body").GetComponent<TMP_Text>());
            GameHost.Press(consent, "");
            StoreHotelTests.Hidden(host, consent);
            Assert.False(PsdkService.Instance.ArePersonalizedAdsAccepted());

            // The rejected answer is saved: after a restart and five frames no consent dialog
            // appears, and ads stay unpersonalized.
            host.Restart();
            host.Frames(5);
            Assert.Null(Object.FindObjectOfType<GdprConsentDialog>());
            Assert.False(PsdkService.Instance.ArePersonalizedAdsAccepted());

            SettingsDialog settings = OpenSettings(host);
            GameHost.Press(settings, "BottomButtons/PrivacySettings");
            PrivacySettingsDialog privacy = StoreHotelTests.Shown<PrivacySettingsDialog>(host);
            // The same tap on the privacy dialog's body link leads on to the forget-me dialog
            // instead of closing.
            TapFirstCharacter(privacy.transform.Find("Body").GetComponent<TMP_Text>());
            GameHost.Press(privacy, "");
            ForgetMeDialog forgetMe = StoreHotelTests.Shown<ForgetMeDialog>(host);
            GameHost.Press(forgetMe, "ConfirmButton");
            StoreHotelTests.Shown<ForgetMeRequestSentDialog>(host);
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void SettingsOpenAfterARestartWithMusicOffAndDebugToolsOn()
        {
            GameHost host = StoreHotelTests.BootWithDialogs();
            SettingsDialog settings = OpenSettings(host);
            GameHost.Press(settings, "Music");
            // The sectors are pressed in this exact order, and the assertions below require that
            // the sequence turns debug tools on.
            foreach (int sector in new[] { 0, 2, 3, 3, 0, 1, 2, 3 })
            {
                GameHost.Press(settings, "DebugSector" + sector);
            }
            Assert.False(GameHost.Service<GothSettingsService>().m_musicEnabled);
            Assert.True(GameHost.Service<GothSettingsService>().m_debugToolsEnabled);

            host.Restart();
            settings = OpenSettings(host);
            // After the restart the Music toggle reads off, so the music choice was saved and
            // reloaded.
            Assert.False(settings.transform.Find("Music").GetComponent<ToggleButtonUIView>().GetToggleState());
            GameHost.Service<IAPService>().ShowStore(IAPType.Premium);
            // The store's debug button being active shows that the debug tools setting also
            // outlived the restart.
            Assert.True(Object.FindObjectOfType<StoreDebugController>().transform.Find("DebugButton").gameObject.activeSelf);
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void RestorePurchasesShowsItsResultOverSettingsAndARenovationLootBoxsCallbackRunsOnlyAsItCloses()
        {
            GameHost host = StoreHotelTests.BootWithDialogs();
            // A renovation's loot box, as the hotel shows it, opened and its reward confirmed.
            int boxClosed = 0;
            // boxClosed counts callback runs, so it is 0 until the box closes and must stay at 1
            // afterwards.
            GameHost.Service<LootBoxService>().RewardRenovationLootBox(() => boxClosed++);
            LootBoxDialog box = StoreHotelTests.Shown<LootBoxDialog>(host);
            GameHost.Press(box, "Chest");
            host.Frames(30);
            GameHost.Press(box, "ConfirmButton");
            StoreHotelTests.Hidden(host, box);
            Assert.Equal(1, boxClosed);
            SettingsDialog settings = OpenSettings(host);

            GameHost.Press(settings, "RestorePurchases");
            SingleButtonDialog result = StoreHotelTests.Shown<SingleButtonDialog>(host);
            Assert.Equal("Restore Failed", result.transform.Find("Title").GetComponent<TextMeshProUGUI>().text);
            // The result dialog opens over settings without hiding it, while a loading dialog is
            // still present.
            Assert.True(settings.IsRevealed());
            Assert.NotNull(Object.FindObjectOfType<LoadingDialog>());

            GameHost.Press(result, "ConfirmButton");
            StoreHotelTests.Hidden(host, result);
            // RunUntil reports whether the loading dialog went away; closing the result must not
            // close settings or rerun the box callback.
            Assert.True(host.RunUntil(() => Object.FindObjectOfType<LoadingDialog>() == null));
            Assert.True(settings.IsRevealed());
            Assert.Equal(1, boxClosed);
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void TheSplashsAgeGateTakesTheAgeItOpensOn()
        {
            GameHost host = GameHost.Boot();
            // The Splash scene's part: its director, and its view with the age gate's scroll list.
            GameObject gate = new GameObject("AgeGate");
            ScrollRect scroll = gate.AddComponent<ScrollRect>();
            // Fields are set by name from the tuples, and the same ScrollRect is given both to the
            // age gate and to its GothScrollView.
            AgeGateUIView ageGate = GameHost.AddSceneComponent<AgeGateUIView>(gate, ("m_textAges", gate.AddComponent<TextMeshProUGUI>()),
                ("m_scrollRect", scroll), ("m_scrollView", GameHost.AddSceneComponent<GothScrollView>(gate, ("m_scrollRect", scroll))));
            GameHost.AddSceneComponent<SplashSceneView>(new GameObject("SplashSceneView"), ("m_ageGateView", ageGate));
            new GameObject("SplashLocalDirector").AddComponent<SplashLocalDirector>();

            // The gate starts out inactive, and the run waits until the splash director shows it.
            Assert.True(host.RunUntil(() => gate.activeSelf));
            host.Frames(2);
            ageGate.TriggerConfirm();
            Assert.True(GameHost.Service<FirstEncounterService>().IsEncountered("AgeGate"));
            // Confirming without scrolling must store a birth year four years before the current
            // UTC year.
            Assert.Equal(System.DateTime.UtcNow.Year - 4, ((GothSettingsService)GameHost.Service<SettingsService>()).m_yearOfBirth);
            Assert.False(gate.activeSelf);
            Assert.Empty(host.m_errors);
        }

        // ---- helpers ----

        /// <summary>Boots, answers the consent question and opens the title (its director placed as the scene holds it).</summary>
        private static GameHost EnterTitle()
        {
            GameHost host = GameHost.Boot();
            GdprConsentDialog consent = StoreHotelTests.Shown<GdprConsentDialog>(host);
            GameHost.Press(consent, "ConfirmButton");
            StoreHotelTests.Hidden(host, consent);

            // The callback places the title's director when Landing loads, so it has to be
            // registered before SwitchTo.
            GameHost.OnSceneLoad("Landing", () => new GameObject("LandingLocalDirector").AddComponent<LandingLocalDirector>());
            host.SwitchTo("Landing");
            return host;
        }

        /// <summary>Opens settings, the shared dialogs made first as every scene's director does.</summary>
        private static SettingsDialog OpenSettings(GameHost host)
        {
            GothDialogService dialogs = (GothDialogService)GameHost.Service<DialogService>();
            dialogs.CreateDialogObjects();
            dialogs.PushSettingsDialog();
            return StoreHotelTests.Shown<SettingsDialog>(host);
        }

        /// <summary>Puts the pointer on the text's first character, at its point on the screen.</summary>
        private static void TapFirstCharacter(TMP_Text text)
        {
            Rect rect = text.rectTransform.rect;
            // The point is one unit in from the rect's top-left corner, in local coordinates. For
            // example, xMin -100 and yMax 20 give (-99, 19), and ScreenPoint turns that into
            // screen space.
            Input.SetMousePosition(GameHost.ScreenPoint(text.rectTransform, new Vector2(rect.xMin + 1f, rect.yMax - 1f)));
        }
    }
}
