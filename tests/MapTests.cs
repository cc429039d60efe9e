using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using CoreFramework;
using TabTale.Plugins.PSDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Goth.Tests
{
    /// <summary>
    /// The map: the level-select map opens from a switch to its scene and its jobs run
    /// from its views (zones, doors and Play, out of energy, characters, the loot-box store).
    /// </summary>
    public sealed class MapTests
    {
        private const string k_player = "DefaultPlayerBank";

        [Fact]
        public void MapOpensFromASceneSwitchAndZoneCardsElevatorsAndBackMoveBetweenItsViews()
        {
            GameHost host = GameHost.Boot();
            CompleteZoneOne();
            LevelSelectLocalDirector director = OpenMap(host);
            Assert.True(director.IsReady());
            Assert.False(((GothSceneService)GameHost.Service<SceneService>()).IsTransitioning());
            LevelSelectUIController ui = Object.FindObjectOfType<LevelSelectUIController>();
            LevelSelectUIView levels = Object.FindObjectOfType<LevelSelectUIView>();
            AssertViewingZone(host, 1);
            Assert.False(ui.ZoneSelectView.gameObject.activeSelf);

            // Back goes to zone select, a zone's card to its levels, and the elevators back to
            // zone select (the right one since zone 2 is open).
            GameHost.Press(levels, "Buttons/BackButton");
            AssertViewingZoneSelect(host, ui);
            GameHost.Press(ZoneCard(ui, 2), string.Empty);
            AssertViewingZone(host, 2);
            GameHost.Press(Elevator(right: false), "Button");
            AssertViewingZoneSelect(host, ui);
            GameHost.Press(ZoneCard(ui, 1), string.Empty);
            AssertViewingZone(host, 1);
            GameHost.Press(Elevator(right: true), "Button");
            AssertViewingZoneSelect(host, ui);
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void ZoneSelectHighlightsTheCardOfTheNextLevelsZone()
        {
            GameHost host = GameHost.Boot();
            OpenMap(host);
            LevelSelectUIController ui = Object.FindObjectOfType<LevelSelectUIController>();

            GameHost.Press(Object.FindObjectOfType<LevelSelectUIView>(), "Buttons/BackButton");
            AssertViewingZoneSelect(host, ui);
            Transform particles = ui.ZoneSelectView.transform.Find("Zones").GetChild(0).Find("HighlightParticles");
            Assert.True(particles != null && particles.gameObject.activeSelf);
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void TheFirstHotelTutorialsHighlightTheHotelButtonAndThenTheDecorToBuy()
        {
            GameHost host = GameHost.Boot();
            // Level 7 is done, so the map starts the first hotel tutorial.
            ProgressionData progression = GameHost.Service<ProgressionService>().ProgressionData;
            for (int level = 1; level <= 7; level++)
            {
                progression.m_levelData[level] = new ProgressionLevelData(level);
            }
            HotelTests.PlaceHotelScene();
            OpenMap(host);
            host.TapThroughCharacterDialogs();

            // The hotel button stands above the overlay, which takes the tap and hands it on.
            RectTransform hotelButton = (RectTransform)Object.FindObjectOfType<LevelSelectUIView>().transform.Find("Buttons/HotelButton");
            Assert.True(host.RunUntil(() => hotelButton.GetComponent<Canvas>() != null));
            ObjectHighlightInputCapture overlay = Object.FindObjectOfType<ObjectHighlightInputCapture>();
            overlay.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { position = GameHost.ScreenPoint(hotelButton, new Vector2(hotelButton.rect.x + 1f, hotelButton.rect.y + 1f)) });

            GothSceneService scenes = (GothSceneService)GameHost.Service<SceneService>();
            Assert.True(host.RunUntil(() => SceneManager.GetActiveScene().name == "Hotel" && !scenes.IsTransitioning()));
            Assert.True(GameHost.Service<FirstEncounterService>().IsEncountered("TutorialHotel1"));
            Assert.False(overlay.gameObject.activeInHierarchy);

            // The title's Play starts the second in the hotel: room one, its middle decor, and
            // the one card it leaves to tap is bought.
            LandingLocalDirector landing = null;
            GameHost.OnSceneLoad("Landing", () => landing = new GameObject("LandingLocalDirector").AddComponent<LandingLocalDirector>());
            host.SwitchTo("Landing");
            landing.OnPlayPressed();
            Assert.True(host.RunUntil(() => SceneManager.GetActiveScene().name == "Hotel" && !scenes.IsTransitioning()));
            host.TapThroughCharacterDialogs();
            GameHost.Press(Object.FindObjectOfType<HotelView>().m_floorViews[0].m_roomViews[0], "");
            host.TapThroughCharacterDialogs();
            HotelRoomUIView roomUI = HotelTests.Active<HotelRoomUIView>(host);
            GameHost.Press(roomUI, "DecorMiddleButton");
            RoomDecorCatalogView catalog = HotelTests.Active<RoomDecorCatalogView>(host);
            host.Frames(5);
            GameHost.Press(catalog.GetComponentsInChildren<DecorUIElementView>().Single(card => card.transform.Find("BuyButton").gameObject.activeSelf), "BuyButton");
            GameHost.Press(roomUI, "PurchaseDecor/ConfirmButton");
            Assert.True(host.RunUntil(() => GameHost.Service<FirstEncounterService>().IsEncountered("TutorialHotel2")));
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void OutOfEnergyIsRefilledWithPremiumOrAnAdAndADoorsPlaySpendsEnergyWithItsCeremonyAndLoadsTheLevel()
        {
            GameHost host = GameHost.Boot();
            CompleteZoneOne();
            BankAccount account = GameHost.Service<BankService>().GetAccount(k_player);
            IAPService iap = GameHost.Service<IAPService>();
            OpenMap(host);

            // With no energy, door 5's Play opens the out-of-energy dialog. Short of premium, its
            // Buy opens the store and takes nothing.
            account.Withdraw("Energy", 5);
            account.Withdraw("Premium", account.GetBalance("Premium") - 7);
            LevelInfoUIView info = OpenLevelInfo(host, 5);
            Assert.Equal("Level 5", info.transform.Find("Title").GetComponent<TMPro.TextMeshProUGUI>().text);
            GameHost.Press(info, "PlayButton");
            GameHost.Press(StoreHotelTests.Shown<OutOfEnergyDialog>(host), "BuyButton");
            Assert.True(iap.IsStoreOpen());
            Assert.Equal((0, 7), (account.GetBalance("Energy"), account.GetBalance("Premium")));
            CloseStore(host);

            // With the price, Buy refills the energy to its maximum, charged once.
            account.Deposit("Premium", 9);
            GameHost.Press(info, "PlayButton");
            OutOfEnergyDialog dialog = StoreHotelTests.Shown<OutOfEnergyDialog>(host);
            GameHost.Press(dialog, "BuyButton");
            StoreHotelTests.Hidden(host, dialog);
            Assert.Equal((5, 8), (account.GetBalance("Energy"), account.GetBalance("Premium")));

            // A watched rewarded ad gives one energy.
            account.Withdraw("Energy", 5);
            PsdkTestControls.SetRewardedAdsReady(true);
            host.Frames(1);
            GameHost.Press(info, "PlayButton");
            GameHost.Press(StoreHotelTests.Shown<OutOfEnergyDialog>(host), "AdsButton");
            Assert.True(host.RunUntil(() => account.GetBalance("Energy") == 1));
            Assert.Equal(8, account.GetBalance("Premium"));

            // Play takes that energy, runs the spend ceremony, then loads the Level scene and
            // starts its director on the level with the selected character.
            LevelLocalDirector level = null;
            GameHost.OnSceneLoad("Level", () => level = new GameObject("LevelLocalDirector").AddComponent<LevelLocalDirector>());
            int levelsStarted = 0;
            Action onMissionStarted = () => levelsStarted++;
            LevelLocalDirector.OnMissionStarted += onMissionStarted;
            GameHost.Press(info, "PlayButton");
            Assert.Equal(0, account.GetBalance("Energy"));
            host.Frames(3);
            Assert.False(((GothSceneService)GameHost.Service<SceneService>()).IsTransitioning());
            Assert.True(host.RunUntil(() => levelsStarted == 1));
            LevelLocalDirector.OnMissionStarted -= onMissionStarted;
            Assert.Equal("Level", SceneManager.GetActiveScene().name);
            Assert.Equal(PlayerType.Mavis, level.Character);
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void CharactersAreSelectedBoughtWithPremiumThroughTheirConfirmationAndRunFreeAfterARewardedAd()
        {
            GameHost host = GameHost.Boot();
            ProgressionService progression = GameHost.Service<ProgressionService>();
            BankAccount account = GameHost.Service<BankService>().GetAccount(k_player);
            IAPService iap = GameHost.Service<IAPService>();
            OpenMap(host);
            CharacterSelectUIView select = Object.FindObjectOfType<LevelSelectUIController>().CharacterSelectUI;
            LevelSelectUIView levels = Object.FindObjectOfType<LevelSelectUIView>();

            // Hank is bought with premium through his confirmation, then selected: the map shows him.
            account.Deposit("Premium", iap.GetCharacterCost(PlayerType.Hank) - account.GetBalance("Premium"));
            GameHost.Press(levels, "Buttons/CharacterSelectButton");
            Assert.True(select.gameObject.activeSelf);
            GameHost.Press(Card(select, PlayerType.Hank), "BuyButton");
            PurchaseConfirmationDialog confirm = StoreHotelTests.Shown<PurchaseConfirmationDialog>(host);
            GameHost.Press(confirm, "BuyButton");
            StoreHotelTests.Hidden(host, confirm);
            Assert.Equal((0, 1), (account.GetBalance("Premium"), account.GetBalance("Hank")));
            GameHost.Press(Card(select, PlayerType.Hank), "SelectButton");
            Assert.Equal(PlayerType.Hank, progression.ProgressionData.m_selectedPlayerType);
            Assert.False(select.gameObject.activeSelf);
            Assert.StartsWith("LSCharacterHank", Object.FindObjectOfType<LevelSelectCharacterView>().name);

            // Too little premium for Wendy: her confirmation opens the store and nothing changes hands.
            GameHost.Press(levels, "Buttons/CharacterSelectButton");
            GameHost.Press(Card(select, PlayerType.Wendy), "BuyButton");
            confirm = StoreHotelTests.Shown<PurchaseConfirmationDialog>(host);
            GameHost.Press(confirm, "BuyButton");
            Assert.True(iap.IsStoreOpen());
            Assert.Equal((0, 0), (account.GetBalance("Premium"), account.GetBalance("Wendy")));
            CloseStore(host);
            GameHost.Press(select, "BackButton");

            // Online with an ad ready, Pedro runs free for one run after a rewarded ad; back on
            // the map the run is over and Hank is selected again.
            Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
            PsdkTestControls.SetRewardedAdsReady(true);
            host.Frames(1);
            GameHost.Press(levels, "Buttons/CharacterSelectButton");
            GameHost.Press(Card(select, PlayerType.Pedro), "FreeRunBanner");
            Assert.True(host.RunUntil(() => progression.IsFreeRun()));
            Assert.Equal(PlayerType.Pedro, progression.ProgressionData.m_selectedPlayerType);
            Assert.False(select.gameObject.activeSelf);
            Assert.Equal(0, account.GetBalance("Pedro"));
            host.SwitchTo("LevelSelect", allowSameScene: true);
            Assert.Equal(PlayerType.Hank, progression.ProgressionData.m_selectedPlayerType);
            Assert.False(progression.IsFreeRun());
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void LootBoxStoreOpensTheTimedBoxByRewardedAdUntilItRegeneratesAndTheKeyAndPremiumBoxesForTheirPrice()
        {
            GameHost host = GameHost.Boot();
            LootBoxService boxes = GameHost.Service<LootBoxService>();
            BankAccount account = GameHost.Service<BankService>().GetAccount(k_player);
            account.Deposit("LootBoxKey", 1);
            Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
            PsdkTestControls.SetRewardedAdsReady(true);
            OpenMap(host);
            GameHost.Press(Object.FindObjectOfType<LevelSelectUIView>(), "Buttons/LootBoxButton");
            LootBoxStoreView store = Object.FindObjectOfType<LootBoxStoreView>();
            GameObject watch = store.transform.Find("Timed/WatchButton").gameObject;

            // The timed box: a rewarded ad opens it, then the store counts down its four hours.
            AssertBoxOpened(() =>
            {
                GameHost.Press(store, "Timed/WatchButton");
                Assert.True(host.RunUntil(() => !boxes.IsTimeBoxReady()));
            }, LootBoxService.k_keyLootBoxTimed, 7, null, 0);
            Assert.False(watch.activeSelf);
            Assert.True(store.transform.Find("Timed/TimeRemaining").gameObject.activeSelf);
            Assert.InRange(boxes.GetNextRefreshTime().TotalSeconds, 14340, 14400);
            var state = (Dictionary<string, object>)boxes.Serialize();
            DateTime start = XmlConvert.ToDateTime((string)state["TimeRegenStarted"], XmlDateTimeSerializationMode.Utc);
            state["TimeRegenStarted"] = XmlConvert.ToString(start.AddSeconds(-14400), XmlDateTimeSerializationMode.Utc);
            boxes.Deserialize(state);
            Assert.True(host.RunUntil(() => watch.activeSelf));

            // The key box costs a key and the premium box premium.
            AssertBoxOpened(() => GameHost.Press(store, "Key/OpenButton"), LootBoxService.k_keyLootBoxKey, 3, "LootBoxKey", boxes.m_keyCost);
            AssertBoxOpened(() => GameHost.Press(store, "Premium/OpenButton"), LootBoxService.k_keyLootBoxPremium, 5, "Premium", boxes.m_premiumCost);

            // Without a key the player is told so; short of premium the store opens. Nothing is paid.
            account.Withdraw("Premium", account.GetBalance("Premium") - (boxes.m_premiumCost - 1));
            Dictionary<string, int> before = Balances(account);
            GameHost.Press(store, "Key/OpenButton");
            StoreHotelTests.Shown<SingleButtonDialog>(host);
            GameHost.Press(store, "Premium/OpenButton");
            Assert.True(GameHost.Service<IAPService>().IsStoreOpen());
            Assert.Equal(before, Balances(account));
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void APurchaseRefusedForWantOfPremiumLeavesNoHandlersSoTheNextBuyFromAnyOpenerChargesAndGivesOnce()
        {
            GameHost host = GameHost.Boot();
            CompleteZoneOne();
            BankAccount account = GameHost.Service<BankService>().GetAccount(k_player);
            OpenMap(host);
            LevelSelectUIView levels = Object.FindObjectOfType<LevelSelectUIView>();
            account.Withdraw("Energy", 5);
            account.Withdraw("Premium", account.GetBalance("Premium") - 5);

            // Energy: a door's Play is refused for want of premium, then the energy "+" pushes
            // the same dialog; its Buy charges once and gives its one energy once.
            GameHost.Press(OpenLevelInfo(host, 5), "PlayButton");
            GameHost.Press(StoreHotelTests.Shown<OutOfEnergyDialog>(host), "BuyButton");
            CloseStore(host);
            account.Deposit("Premium", 20);
            GameHost.Press(levels, "Energy/AddButton");
            GameHost.Press(StoreHotelTests.Shown<OutOfEnergyDialog>(host), "BuyButton");
            Assert.Equal((1, 17), (account.GetBalance("Energy"), account.GetBalance("Premium")));

            // A character: a refused buy, then a paid one (Hank costs 50), charges once and
            // gives him once.
            CharacterSelectUIView select = Object.FindObjectOfType<LevelSelectUIController>().CharacterSelectUI;
            GameHost.Press(levels, "Buttons/CharacterSelectButton");
            GameHost.Press(Card(select, PlayerType.Hank), "BuyButton");
            GameHost.Press(StoreHotelTests.Shown<PurchaseConfirmationDialog>(host), "BuyButton");
            CloseStore(host);
            account.Deposit("Premium", 88);
            GameHost.Press(Card(select, PlayerType.Hank), "BuyButton");
            GameHost.Press(StoreHotelTests.Shown<PurchaseConfirmationDialog>(host), "BuyButton");
            Assert.Equal((1, 55), (account.GetBalance("Hank"), account.GetBalance("Premium")));
            Assert.Empty(host.m_errors);
        }

        // ---- helpers: the LevelSelect scene's part ----

        /// <summary>
        /// A save where zone 1 is complete (so zone 2 is open) and the hotel tutorials its
        /// levels start are done.
        /// </summary>
        private static void CompleteZoneOne()
        {
            GameHost.Service<ProgressionService>().DebugCompleteZone(1);
            for (int tutorial = 1; tutorial <= 5; tutorial++)
            {
                GameHost.Service<FirstEncounterService>().SetEncountered("TutorialHotel" + tutorial, true);
            }
        }

        /// <summary>
        /// Switches to the LevelSelect scene through the scene service, as the splash and landing
        /// do, with the objects the scene holds placed when it loads; waits for the switch to end.
        /// </summary>
        private static LevelSelectLocalDirector OpenMap(GameHost host)
        {
            GameHost.OnSceneLoad("LevelSelect", PlaceMapScene);
            host.SwitchTo("LevelSelect");
            return Object.FindObjectOfType<LevelSelectLocalDirector>();
        }

        /// <summary>
        /// What the LevelSelect scene holds: the main camera with its controller and background,
        /// the UI controller with its background, vignette and light mood, and the director.
        /// </summary>
        internal static void PlaceMapScene()
        {
            GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            Camera camera = cameraObject.AddComponent<Camera>();
            GameHost.AddSceneComponent<LevelSelectCameraController>(cameraObject, ("m_backgroundSprite", Sprite("Background")));
            LightMoodComponent lightMood = GameHost.AddSceneComponent<LightMoodComponent>(new GameObject("LightMood"),
                ("m_topLightRenderer", Sprite("TopLight")), ("m_bottomLightRenderer", Sprite("BottomLight")));
            GameHost.AddSceneComponent<LevelSelectUIController>(new GameObject("LevelSelectUIController"),
                ("m_levelSelectBackground", new GameObject("LevelSelectBackground")), ("m_objectLevelVignette", new GameObject("Vignette")), ("m_lightMood", lightMood));
            GameHost.AddSceneComponent<LevelSelectLocalDirector>(new GameObject("LevelSelectLocalDirector"), ("m_camera", camera));
        }

        private static SpriteRenderer Sprite(string name)
        {
            SpriteRenderer renderer = new GameObject(name).AddComponent<SpriteRenderer>();
            renderer.sprite = Resources.Load<Sprite>("Sprites/LevelSelect/" + name);
            return renderer;
        }

        // ---- helpers: the map's views ----

        /// <summary>The transitions are over and the zone's levels are shown, one door each.</summary>
        private static void AssertViewingZone(GameHost host, int zone)
        {
            Assert.True(host.RunUntil(() => Object.FindObjectOfType<GothTransitionView>() == null));
            Assert.NotNull(Object.FindObjectOfType<LevelSelectUIView>());
            Assert.Equal(GameHost.Service<ProgressionService>().GetZoneLevels(zone), Object.FindObjectsOfType<LevelDoorView>().Select(door => door.LevelNumber));
        }

        private static void AssertViewingZoneSelect(GameHost host, LevelSelectUIController ui)
        {
            Assert.True(host.RunUntil(() => Object.FindObjectOfType<GothTransitionView>() == null));
            Assert.True(ui.ZoneSelectView.gameObject.activeSelf);
            Assert.Null(Object.FindObjectOfType<LevelSelectView>());
        }

        /// <summary>Taps the level's door and waits for its level card to be shown.</summary>
        private static LevelInfoUIView OpenLevelInfo(GameHost host, int levelNumber)
        {
            GameHost.Press(Object.FindObjectsOfType<LevelDoorView>().Single(door => door.LevelNumber == levelNumber), "Button");
            LevelInfoUIView info = Object.FindObjectOfType<LevelInfoUIView>();
            Assert.NotNull(info);
            host.Frames(10);
            return info;
        }

        /// <summary>The character's card: one per character, in the order PlayerType lists them.</summary>
        private static CharacterUIView Card(CharacterSelectUIView select, PlayerType playerType)
        {
            return select.transform.Find("Scroll/Viewport/Characters").GetChild((int)playerType - (int)PlayerType.Mavis).GetComponent<CharacterUIView>();
        }

        private static void CloseStore(GameHost host)
        {
            GameHost.Press(Object.FindObjectOfType<StoreUIView>(), "Contents/CloseButton");
            Assert.True(host.RunUntil(() => !GameHost.Service<IAPService>().IsStoreOpen()));
        }

        private static ZoneCardUIView ZoneCard(LevelSelectUIController ui, int zone)
        {
            return ui.ZoneSelectView.transform.Find("Zones").GetChild(zone - 1).GetComponent<ZoneCardUIView>();
        }

        private static LevelSelectElevatorView Elevator(bool right)
        {
            LevelSelectElevatorView[] elevators = Object.FindObjectsOfType<LevelSelectElevatorView>().OrderBy(elevator => elevator.transform.localPosition.x).ToArray();
            return right ? elevators[1] : elevators[0];
        }

        // ---- helpers: loot boxes ----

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
            return k_itemCurrencies.Values.ToDictionary(currency => currency, account.GetBalance);
        }

        /// <summary>
        /// Opens a box and checks that the item its roll gives (the engine's generator seeded so
        /// that the game's roll repeats the test's) was paid into the bank, up to the currency's
        /// maximum, and its price taken. The seeds give no infinite energy.
        /// </summary>
        private static void AssertBoxOpened(Action open, string boxID, int seed, string costCurrency, int cost)
        {
            BankAccount account = GameHost.Service<BankService>().GetAccount(k_player);
            LootBoxData box = GameHost.Service<MetadataService>().GetLoader<LootBoxData>().GetItem(boxID);
            UnityEngine.Random.InitState(seed);
            LootBoxContentsData item = box.GetRandomizedItem();
            UnityEngine.Random.InitState(seed);
            Dictionary<string, int> expected = Balances(account);
            string currency = k_itemCurrencies[item.m_itemType];
            expected[currency] = Math.Min(expected[currency] + item.m_count, account.GetMaximumBalance(currency));
            if (costCurrency != null)
            {
                expected[costCurrency] -= cost;
            }
            open();
            Assert.Equal(expected, Balances(account));
        }
    }
}
