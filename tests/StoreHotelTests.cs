using System.Collections.Generic;
using System.Linq;

using CoreFramework;
using TabTale.Plugins.PSDK;
using UnityEngine;
using Xunit;

namespace Goth.Tests
{
    /// <summary>
    /// Jobs 8 (store) and 9 (hotel), driven as the store and hotel views drive them.
    /// </summary>
    public sealed class StoreHotelTests
    {
        private const string k_starterPackStoreId = "com.norsano.hotel.transylvania.adventure_starterpack";
        private const string k_noAdsStoreId = "com.norsano.hotel.transylvania.adventure_noads";

        [Fact]
        public void PremiumPricedItemIsBoughtThroughTheBank()
        {
            GameHost host = BootWithDialogs();
            BankService bank = GameHost.Service<BankService>();
            bank.Deposit("Premium", 100);
            int premium = bank.GetBalance("Premium", "DefaultPlayerBank");
            int grind = bank.GetBalance("Grind", "DefaultPlayerBank");

            StoreElementUIView card = OpenStoreAt(host, "IAPGrind_0");
            GameHost.Press(card, "BuyButton");
            PurchaseConfirmationDialog confirm = Shown<PurchaseConfirmationDialog>(host);
            GameHost.Press(confirm, "BuyButton");
            Hidden(host, confirm);

            SingleButtonDialog result = Shown<SingleButtonDialog>(host);
            Assert.Equal(premium - 10, bank.GetBalance("Premium", "DefaultPlayerBank"));
            Assert.Equal(grind + 500, bank.GetBalance("Grind", "DefaultPlayerBank"));
            Assert.Equal("Purchase Complete", Title(result));
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void PremiumItemTheBankCannotAffordOffersMoreGemsAndWithdrawsNothing()
        {
            GameHost host = BootWithDialogs();
            BankService bank = GameHost.Service<BankService>();
            int premium = bank.GetBalance("Premium", "DefaultPlayerBank");
            Assert.True(premium < 70);

            GameHost.Press(OpenStoreAt(host, "IAPGrind_2"), "BuyButton");
            CannotAffordDialog offer = Shown<CannotAffordDialog>(host);
            Assert.False(GameHost.Service<IAPService>().IsStoreOpen());
            GameHost.Press(offer, "ConfirmButton");
            Hidden(host, offer);

            Assert.True(GameHost.Service<IAPService>().IsStoreOpen());
            Assert.Equal(premium, bank.GetBalance("Premium", "DefaultPlayerBank"));
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void RealMoneyPurchaseGrantsNothingUnpaidAndDepositsTheContentsWhenPaid()
        {
            GameHost host = BootWithDialogs();
            PsdkTestControls.SetProduct(k_starterPackStoreId, 1.99m, "$1.99", "USD", consumable: true);
            PsdkTestControls.RaiseBillingInit();
            host.Frames(2);
            BankService bank = GameHost.Service<BankService>();
            string[] currencies = { "Premium", "Grind", "HP", "Hoover", "Seeker" };
            int[] before = currencies.Select(c => bank.GetBalance(c, "DefaultPlayerBank")).ToArray();

            GameHost.Press(OpenStoreAt(host, "IAPPackStarter"), "BuyButton");
            SingleButtonDialog result = Shown<SingleButtonDialog>(host);
            Assert.Equal("Purchase Failed", Title(result));
            Assert.Equal(before, currencies.Select(c => bank.GetBalance(c, "DefaultPlayerBank")));
            GameHost.Press(result, "ConfirmButton");
            Hidden(host, result);

            PsdkTestControls.SetNextPurchaseResult(TabTale.PurchaseIAPResultCode.Success);
            GameHost.Press(OpenStoreAt(host, "IAPPackStarter"), "BuyButton");
            result = Shown<SingleButtonDialog>(host);
            Assert.Equal("Purchase Complete", Title(result));
            int[] gained = { 50, 500, 2, 2, 2 };
            Assert.Equal(before.Select((b, i) => b + gained[i]), currencies.Select(c => bank.GetBalance(c, "DefaultPlayerBank")));
            Assert.True(GameHost.Service<FirstEncounterService>().IsEncountered("StarterPackIAP"));
            Assert.Equal(new[] { k_starterPackStoreId, k_starterPackStoreId }, PsdkTestControls.PurchaseCalls);
            Assert.Equal(k_starterPackStoreId, PsdkTestControls.ReportedPurchases.Single().ProductId);

            // Closing the dialog plays the reward ceremony.
            GameHost.Press(result, "ConfirmButton");
            Hidden(host, result);
            host.Frames(90);
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void NoAdsPurchaseTurnsAdsOffForGoodAndLeavesTheStore()
        {
            GameHost host = BootWithDialogs();
            PsdkTestControls.SetProduct(k_noAdsStoreId, 2.99m, "$2.99", "USD", noAds: true);
            PsdkTestControls.RaiseBillingInit();
            host.Frames(2);
            PsdkTestControls.SetNextPurchaseResult(TabTale.PurchaseIAPResultCode.Success);

            GameHost.Press(OpenStoreAt(host, "IAPNoAds"), "BuyButton");
            SingleButtonDialog result = Shown<SingleButtonDialog>(host);
            GameHost.Press(result, "ConfirmButton");
            Hidden(host, result);
            Assert.False(GameHost.Service<AdsService>().AreAdsEnabled());

            host.Restart();
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            Assert.False(GameHost.Service<AdsService>().AreAdsEnabled());
            OpenStoreAt(host, "IAPGrind_0");
            Assert.DoesNotContain(Object.FindObjectOfType<StoreUIView>().GetComponentsInChildren<StoreElementUIView>(), card => card.GetIapData().m_id == "IAPNoAds");
            Assert.Empty(host.m_errors);
        }

        /// <summary>
        /// The Hotel scene's views and HotelSceneController need the scene (camera, UI and FX
        /// controllers), which is the engine's; so this takes the data side of each step the way
        /// HotelSceneController does it, on the room view HotelFactory builds.
        /// </summary>
        [Fact]
        public void RoomIsDecoratedRushedPaintedAndAFloorBought()
        {
            GameHost host = GameHost.Boot();
            HotelDataService hotel = EnterHotel();
            BankService bank = GameHost.Service<BankService>();
            bank.Deposit("Grind", 2000);
            int grind = bank.GetBalance("Grind", "DefaultPlayerBank");
            int premium = bank.GetBalance("Premium", "DefaultPlayerBank");

            // Decorate (TriggerConfirmPurchaseDecor): the first middle decor with a price.
            DecorData decor = hotel.DecorDataTable.GetData(3);
            Assert.Equal(DecorData.DecorType.Middle, decor.m_decorType);
            StartRenovation(hotel, FirstRoom(hotel), HotelSceneController.RenovationTarget.DecorMiddle, decor.m_id, decor.m_grindCost);
            Assert.Equal(grind - decor.m_grindCost, bank.GetBalance("Grind", "DefaultPlayerBank"));
            Assert.InRange(hotel.GetRenovationTimeRemaining(), 1f, 10f);

            // The renovation survives a restart.
            host.Restart();
            hotel = EnterHotel();
            bank = GameHost.Service<BankService>();
            HotelRenovationData renovation = hotel.HotelData.m_renovationData;
            Assert.Equal((1, 1, HotelSceneController.RenovationTarget.DecorMiddle, decor.m_id), (renovation.m_floor, renovation.m_room, renovation.m_renovationTarget, renovation.m_targetID));

            // Rush it (OnPurchaseRushConfirmed): FinishRenovation(true), then the premium cost.
            HotelRoomView room = FirstRoom(hotel);
            int rushCost = hotel.GetRenovationRushCost(Mathf.CeilToInt(hotel.GetRenovationTimeRemaining()));
            Assert.True(bank.GetAccount("DefaultPlayerBank").CanAfford("Premium", rushCost));
            CompleteRenovation(hotel, room);
            bank.Withdraw("Premium", rushCost);
            Assert.Equal(premium - 1, bank.GetBalance("Premium", "DefaultPlayerBank"));
            Assert.Equal(decor.m_id, room.m_roomData.m_decorMiddle);
            Assert.False(hotel.RenovationInProgress());

            // Paint (TriggerPurchasePaint), left to finish: the second renovation takes longer.
            PaintData paint = hotel.PaintDataTable.GetData(1);
            StartRenovation(hotel, room, HotelSceneController.RenovationTarget.Paint, paint.m_id, paint.m_grindCost);
            Assert.InRange(hotel.GetRenovationTimeRemaining(), 50f, 60f);
            hotel.HotelData.m_renovationData.m_timeStarted -= hotel.GetRenovationDuration();
            Assert.True(hotel.GetRenovationTimeRemaining() <= 0f);
            CompleteRenovation(hotel, room);
            Assert.Equal(paint.m_id, room.m_roomData.m_backgroundID);
            Assert.Equal(2, hotel.HotelData.m_numUniqueRenovations);

            // Buy the next floor (OnPurchaseFloorConfirmed and HotelFactory.PurchaseFloor's data).
            grind = bank.GetBalance("Grind", "DefaultPlayerBank");
            int floorIndex = hotel.HotelData.GetUnlockableFloorIndex();
            int floorCost = hotel.GetFloorCost(floorIndex);
            bank.Withdraw("Grind", floorCost);
            PurchaseFloor(hotel, floorIndex);
            hotel.Save();

            host.Restart();
            hotel = EnterHotel();
            Assert.Equal(grind - floorCost, GameHost.Service<BankService>().GetBalance("Grind", "DefaultPlayerBank"));
            Assert.Equal(HotelFloorData.State.Unlocked, hotel.HotelData.m_floors[floorIndex].m_state);
            Assert.Equal(2, hotel.GetNumLockedFloors());
            Assert.Equal(paint.m_id, hotel.HotelData.m_floors[0].m_rooms[0].m_backgroundID);
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void RushCostGrowsWithTimeLeftAndFloorCostPerFloor()
        {
            GameHost.Boot();
            HotelDataService hotel = EnterHotel();

            int[] rushCosts = new[] { 30, 61, 1830, 3600, 45000, 86400, 604800 }.Select(hotel.GetRenovationRushCost).ToArray();
            Assert.Equal(new[] { 1, 2, 6, 10, 25, 40, 120 }, rushCosts);
            Assert.Equal(new[] { 1000, 1500, 2000 }, new[] { 1, 2, 3 }.Select(hotel.GetFloorCost));
        }

        // ---- helpers ----

        /// <summary>
        /// Boots, puts the main camera every scene holds, and builds the shared dialogs as every
        /// scene's director does.
        /// </summary>
        internal static GameHost BootWithDialogs()
        {
            GameHost host = GameHost.Boot();
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            ((GothDialogService)GameHost.Service<DialogService>()).CreateDialogObjects();
            return host;
        }

        /// <summary>Loads the hotel the way HotelFactory.PreloadData does on entering the Hotel scene.</summary>
        private static HotelDataService EnterHotel()
        {
            HotelDataService hotel = GameHost.Service<HotelDataService>();
            if (!hotel.Load())
            {
                hotel.LoadDefaultData();
            }
            return hotel;
        }

        /// <summary>Room 1 on floor 1, built as HotelFactory.CreateFloor and CreateRoom build it (without decor).</summary>
        private static HotelRoomView FirstRoom(HotelDataService hotel)
        {
            HotelFloorData floorData = hotel.HotelData.m_floors[0];
            HotelFloorView floor = ResourceUtils.LoadAndInstantiateGameObject("Prefabs/Hotel/HotelFloor").GetComponent<HotelFloorView>();
            HotelRoomView room = ResourceUtils.LoadAndInstantiateGameObject("Prefabs/Hotel/HotelRoom", floor.transform).GetComponent<HotelRoomView>();
            room.Initialise(null, 1, floorData.m_rooms[0].m_roomNumber, floor, floorData.m_rooms[0], null, null, null);
            floor.Initialise(floorData, 1, new List<HotelRoomView> { room });
            return room;
        }

        /// <summary>The purchase of a decor or paint: withdraw the grind, start the renovation.</summary>
        private static void StartRenovation(HotelDataService hotel, HotelRoomView room, HotelSceneController.RenovationTarget target, int id, int grindCost)
        {
            BankAccount account = GameHost.Service<BankService>().GetAccount("DefaultPlayerBank");
            Assert.True(account.CanAfford("Grind", grindCost));
            account.Withdraw("Grind", grindCost);
            hotel.SetRenovating(room, target, id);
            Assert.True(hotel.RenovationInProgress());
        }

        /// <summary>The data side of HotelSceneController.CompleteRenovation.</summary>
        private static void CompleteRenovation(HotelDataService hotel, HotelRoomView room)
        {
            HotelRenovationData renovation = hotel.HotelData.m_renovationData;
            int oldID;
            if (renovation.m_renovationTarget == HotelSceneController.RenovationTarget.Paint)
            {
                oldID = room.m_roomData.m_backgroundID;
                room.UpdatePaint(renovation.m_targetID);
            }
            else
            {
                oldID = room.m_roomData.m_decorMiddle;
                room.m_roomData.m_decorMiddle = renovation.m_targetID;
            }
            bool firstRenovation = renovation.m_renovationTarget == HotelSceneController.RenovationTarget.Paint ? PaintData.IsStartingPaintIndex(oldID) : DecorData.IsStartingDecorIndex(oldID);
            if (firstRenovation)
            {
                hotel.IncrementUniqueRenovations();
            }
            hotel.HotelData.m_renovationData = null;
            hotel.Save();
        }

        /// <summary>
        /// The data side of HotelFactory.PurchaseFloor: the floor unlocks (with the rooms
        /// CreateFloor gave it) and, when one locked floor is left, a new locked floor is added.
        /// </summary>
        private static void PurchaseFloor(HotelDataService hotel, int floorIndex)
        {
            HotelFloorData floor = hotel.HotelData.m_floors[floorIndex];
            int floorNumber = floorIndex + 1;
            floor.m_rooms = new List<HotelRoomData>
            {
                HotelRoomData.GetDefaultRoomData(floorNumber * 2 - 1),
                HotelRoomData.GetDefaultRoomData(floorNumber * 2)
            };
            floor.m_state = HotelFloorData.State.Unlocked;
            if (hotel.GetNumLockedFloors() == 1)
            {
                hotel.HotelData.m_floors.Add(HotelDataService.GetDefaultLockedFloorData());
            }
        }

        /// <summary>
        /// Opens the store and returns the card of the offer once the offers show (the store
        /// waits for billing to answer, on a later frame).
        /// </summary>
        private static StoreElementUIView OpenStoreAt(GameHost host, string iapId)
        {
            GameHost.Service<IAPService>().ShowStore(IAPType.Premium);
            StoreUIView store = Object.FindObjectOfType<StoreUIView>();
            GameObject offers = store.CategoriesContainer.parent.gameObject;
            Assert.True(host.RunUntil(() => offers.activeSelf));
            return store.GetComponentsInChildren<StoreElementUIView>()
                .Single(card => card.GetIapData().m_id == iapId);
        }

        /// <summary>Waits for the dialog to be presented (its show clip's event marks it revealed).</summary>
        internal static T Shown<T>(GameHost host) where T : GothDialogView
        {
            T dialog = null;
            Assert.True(host.RunUntil(() => (dialog = Object.FindObjectOfType<T>()) != null && dialog.IsRevealed()));
            return dialog;
        }

        /// <summary>Waits for the dialog's hide clip to end and the dialog to go.</summary>
        internal static void Hidden(GameHost host, GothDialogView dialog)
        {
            Assert.True(host.RunUntil(() => dialog == null || !dialog.gameObject.activeSelf));
        }

        private static string Title(SingleButtonDialog dialog)
        {
            return dialog.transform.Find("Title").GetComponent<TMPro.TextMeshProUGUI>().text;
        }
    }
}
