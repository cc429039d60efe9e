/*
 * Plays through the Hotel scene from start to finish. The store opens for an unaffordable floor; a
 * room is then decorated, rushed with premium, painted and finished; a floor is bought; and back
 * presses lead out to the map. PlaceHotelScene registers a builder that runs when Hotel loads and
 * creates the director along with the camera, UI and FX objects, their serialized fields set by
 * name, so it must be called before SwitchTo. Active waits for a view to appear, and Balance reads
 * every balance from the DefaultPlayerBank account.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using CoreFramework;
using TabTale.Plugins.PSDK;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Goth.Tests
{
    /// <summary>
    /// The Hotel scene from its director, driven through its views.
    /// </summary>
    public sealed class HotelTests
    {
        [Fact]
        public void HotelOpensARoomIsDecoratedRushedPaintedAndFinishedAFloorIsBoughtAndBackReturnsToTheMap()
        {
            GameHost host = StoreHotelTests.BootWithDialogs();
            PlaceHotelScene();
            BankService bank = GameHost.Service<BankService>();
            HotelDataService hotel = GameHost.Service<HotelDataService>();
            IAPService iap = GameHost.Service<IAPService>();
            host.SwitchTo("Hotel");
            HotelView hotelView = Object.FindObjectOfType<HotelView>();
            CameraPanComponent cameraPan = Object.FindObjectOfType<CameraPanComponent>();

            // Too little grind for the next floor: the store opens.
            BuyFloorUIView buyFloor = Object.FindObjectOfType<BuyFloorUIView>();
            // With the starting Grind too low for the next floor, the buy button opens the store
            // instead of a confirmation.
            GameHost.Press(buyFloor, "BuyButton");
            Assert.True(iap.IsStoreOpen());
            GameHost.Press(Object.FindObjectOfType<StoreUIView>(), "Contents/CloseButton");
            Assert.True(host.RunUntil(() => !iap.IsStoreOpen()));
            // This deposit covers the decor, paint and floor that follow. The balances are
            // recorded after it so each later charge can be compared against them.
            bank.Deposit("Grind", 2000);
            int grind = Balance(bank, "Grind");
            int premium = Balance(bank, "Premium");

            // Decorate: the room, its middle decor button, a card of the catalog, confirm.
            HotelRoomView room = hotelView.m_floorViews[0].m_roomViews[0];
            GameHost.Press(room, "");
            HotelRoomUIView roomUI = Active<HotelRoomUIView>(host);
            GameHost.Press(roomUI, "DecorMiddleButton");
            // Single requires exactly one card with decor id 3, and that id is checked later as
            // the room's new middle decor.
            DecorUIElementView card = Active<RoomDecorCatalogView>(host).GetComponentsInChildren<DecorUIElementView>().Single(element => element.DecorData.m_id == 3);
            GameHost.Press(card, "BuyButton");
            GameHost.Press(roomUI, "PurchaseDecor/ConfirmButton");
            // Confirming charges the decor's Grind cost and starts a renovation.
            Assert.Equal(grind - card.DecorData.m_grindCost, Balance(bank, "Grind"));
            Assert.True(hotel.RenovationInProgress());

            // Rushed with premium through the rush dialog, which offers no ad while the rush ad
            // cools down.
            PsdkTestControls.SetRewardedAdsReady(true);
            host.Frames(1);
            AdsService ads = GameHost.Service<AdsService>();
            var adsState = (Dictionary<string, object>)ads.Serialize();
            adsState["RushBuildTimerCooldown"] = XmlConvert.ToString(System.DateTime.UtcNow.AddSeconds(1800), XmlDateTimeSerializationMode.Utc);
            ads.Deserialize(adsState);
            GameHost.Press(roomUI, "Progress/RushButton");
            RushRenovationDialog rush = StoreHotelTests.Shown<RushRenovationDialog>(host);
            Assert.False(rush.transform.Find("WatchAdButton").gameObject.activeSelf);
            // The cost is read from the dialog's own label, so the Premium check uses whatever the
            // dialog showed.
            int rushCost = int.Parse(rush.transform.Find("BuyButton/Cost").GetComponent<TextMeshProUGUI>().text);
            GameHost.Press(rush, "BuyButton");
            StoreHotelTests.Hidden(host, rush);
            // Buying deducts that cost, ends the renovation and puts decor 3 in the middle slot.
            Assert.Equal((premium - rushCost, 3), (Balance(bank, "Premium"), room.m_roomData.m_decorMiddle));
            Assert.False(hotel.RenovationInProgress());

            // Painted through the paint catalog, then finished once its time is up.
            grind = Balance(bank, "Grind");
            GameHost.Press(roomUI, "PaintButton");
            RoomPaintCatalogView paints = Active<RoomPaintCatalogView>(host);
            // The paint element with index 1 is picked, and its cost is taken from entry 1 of the
            // paint table.
            GameHost.Press(paints.GetComponentsInChildren<PaintUIElementView>().Single(element => element.m_index == 1), "");
            GameHost.Press(paints, "AcceptButton");
            Assert.Equal(grind - hotel.PaintDataTable.GetData(1).m_grindCost, Balance(bank, "Grind"));
            // Fast-forwarding ends the paint's renovation time. After a frame, the rush button
            // finishes it without charging Premium, sets background 1 and brings the unique
            // renovations to two, the decor and the paint.
            hotel.DebugFastForwardRenovation();
            host.Frames(1);
            GameHost.Press(roomUI, "Progress/RushButton");
            Assert.Equal((1, 2, premium - rushCost), (room.m_roomData.m_backgroundID, hotel.HotelData.m_numUniqueRenovations, Balance(bank, "Premium")));

            // Back zooms out; the next floor is bought and revealed.
            host.PressBack();
            // The zoom-out is over once camera panning is enabled again.
            Assert.True(host.RunUntil(() => cameraPan.enabled));
            grind = Balance(bank, "Grind");
            GameHost.Press(buyFloor, "BuyButton");
            PurchaseConfirmationDialog confirm = StoreHotelTests.Shown<PurchaseConfirmationDialog>(host);
            GameHost.Press(confirm, "BuyButton");
            HotelFloorView floor = hotelView.m_floorViews[1];
            // Floor 1 is unlocked with its cost charged in Grind, and two floors stay locked.
            Assert.Equal((grind - hotel.GetFloorCost(1), HotelFloorData.State.Unlocked, 2), (Balance(bank, "Grind"), floor.m_data.m_state, hotel.GetNumLockedFloors()));
            Assert.True(host.RunUntil(() => cameraPan.enabled));
            // The floor's Locked child is gone once the reveal has finished and panning is back.
            Assert.Null(floor.transform.Find("Locked"));

            // Back returns to the map.
            host.PressBack();
            Assert.True(host.RunUntil(() => SceneManager.GetActiveScene().name == "LevelSelect"));
            // The hotel is gone: a back press on the map no longer reaches it.
            int hotelBackPresses = PsdkTestControls.LoggedEvents.Count(logged => logged.Parameters.ContainsValue("hotel_zoneSelect"));
            host.PressBack();
            Assert.Equal(hotelBackPresses, PsdkTestControls.LoggedEvents.Count(logged => logged.Parameters.ContainsValue("hotel_zoneSelect")));
            Assert.Empty(host.m_errors);
        }

        // ---- helpers ----

        /// <summary>
        /// The Hotel scene's part: its director, the camera with its pan area and background, the
        /// hotel UI with the buttons, currencies, stars and vignette it names, and the FX.
        /// </summary>
        internal static void PlaceHotelScene()
        {
            // The builder runs on each Hotel load. The camera gets the MainCamera tag and the pan
            // object a Collider before the components that use them are added.
            GameHost.OnSceneLoad("Hotel", () =>
            {
                new GameObject("HotelLocalDirector").AddComponent<HotelLocalDirector>();

                GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
                Camera camera = cameraObject.AddComponent<Camera>();
                GameObject pan = new GameObject("CameraPan");
                pan.AddComponent<Collider>();
                CameraPanComponent cameraPan = GameHost.AddSceneComponent<CameraPanComponent>(pan, ("m_camera", camera));
                GameHost.AddSceneComponent<HotelCameraController>(cameraObject, ("m_cameraPan", cameraPan), ("m_backgroundSprite", new GameObject("Background").AddComponent<SpriteRenderer>()));

                GameObject ui = new GameObject("HotelUI");
                GameHost.AddSceneComponent<HotelUIController>(ui,
                    ("m_objectMainCanvas", new GameObject("MainCanvas")),
                    ("m_buttonHome", new GameObject("HomeButton")),
                    ("m_buttonZoomOut", new GameObject("ZoomOut")),
                    ("m_buttonToggleRenovations", new GameObject("ToggleRenovations")),
                    ("m_buttonSettings", new GameObject("Settings")),
                    ("m_objectCurrenciesContainer", new GameObject("Currencies")),
                    ("m_currencyUIGrind", Currency("Grind")),
                    ("m_currencyUIPremium", Currency("Premium")),
                    ("m_starsUI", GameHost.AddSceneComponent<StarsUIItem>(new GameObject("Stars"), ("m_textStars", Text()))),
                    ("m_canvasGroupHotelVignette", new GameObject("HotelVignette").AddComponent<CanvasGroup>()));

                GameHost.AddSceneComponent<HotelFXController>(new GameObject("HotelFX"),
                    ("m_particleFloorUnlock", Particles()),
                    ("m_particleCongratulations", Particles()),
                    ("m_particleItemReveal", new List<ParticleSystem> { Particles(), Particles(), Particles() }));
            });
        }

        /// <summary>Waits for the view of type T to show.</summary>
        internal static T Active<T>(GameHost host) where T : Component
        {
            T view = null;
            // The lambda stores each find in view, so the value returned is the one that ended the
            // wait.
            Assert.True(host.RunUntil(() => (view = Object.FindObjectOfType<T>()) != null));
            return view;
        }

        private static int Balance(BankService bank, string currency)
        {
            return bank.GetBalance(currency, "DefaultPlayerBank");
        }

        private static CurrencyUIItem Currency(string currency)
        {
            return GameHost.AddSceneComponent<CurrencyUIItem>(new GameObject(currency), ("m_currencyID", currency), ("m_currencyAmountText", Text()));
        }

        private static TextMeshProUGUI Text()
        {
            return new GameObject("Text").AddComponent<TextMeshProUGUI>();
        }

        private static ParticleSystem Particles()
        {
            return new GameObject("Particles").AddComponent<ParticleSystem>();
        }
    }
}
