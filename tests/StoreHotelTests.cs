/*
 * Exercises the store and the hotel the way their views do. Tests open the store through
 * IAPService and wait until the offer cards show. They press buttons by name and follow the
 * resulting dialogs with Shown and Hidden, then check bank balances and the purchase calls
 * PsdkTestControls recorded. Real-money items depend on PsdkTestControls registering products,
 * raising billing initialisation and choosing the next purchase result, while premium-priced items
 * are paid from the bank. BootWithDialogs, Shown and Hidden are shared with MetaTests. The last
 * test reads the hotel's pricing directly.
 */
using System.Linq;

using CoreFramework;
using TabTale.Plugins.PSDK;
using UnityEngine;
using Xunit;

namespace Goth.Tests
{
    /// <summary>
    /// The store and the hotel, driven as the store and hotel views drive them.
    /// </summary>
    public sealed class StoreHotelTests
    {
        /// <summary>
        /// Live product ids are derived once from the item ids, so the registered products and the
        /// expected purchase calls use the same ids.
        /// </summary>
        private static readonly string k_starterPackStoreId = IAPUtils.ConvertToLiveProductId("IAPPackStarter");
        private static readonly string k_noAdsStoreId = IAPUtils.ConvertToLiveProductId("IAPNoAds");

        [Fact]
        public void PremiumPricedItemIsBoughtThroughTheBank()
        {
            GameHost host = BootWithDialogs();
            BankService bank = GameHost.Service<BankService>();
            // Depositing 100 Premium makes the purchase affordable whatever the starting balance.
            // Both balances are read after the deposit.
            bank.Deposit("Premium", 100);
            int premium = bank.GetBalance("Premium", "DefaultPlayerBank");
            int grind = bank.GetBalance("Grind", "DefaultPlayerBank");

            StoreElementUIView card = OpenStoreAt(host, "IAPGrind_0");
            // A tab's tap focuses its category.
            Transform lastTab = Object.FindObjectOfType<StoreUIView>().CategoriesContainer.Cast<Transform>().Last();
            GameHost.Press(lastTab, "");
            Assert.True(lastTab.Find("PanelSelected").gameObject.activeSelf);
            GameHost.Press(card, "BuyButton");
            PurchaseConfirmationDialog confirm = Shown<PurchaseConfirmationDialog>(host);
            GameHost.Press(confirm, "BuyButton");
            Hidden(host, confirm);

            SingleButtonDialog result = Shown<SingleButtonDialog>(host);
            // Because the baselines were read after the deposit, only this purchase moves them: 10
            // Premium out and 500 Grind in.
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
            // Premise of the test: the starting Premium balance is below 70, so the bank cannot
            // pay for IAPGrind_2.
            Assert.True(premium < 70);

            GameHost.Press(OpenStoreAt(host, "IAPGrind_2"), "BuyButton");
            CannotAffordDialog offer = Shown<CannotAffordDialog>(host);
            // While the offer dialog shows, the store is closed; it reopens only after
            // ConfirmButton is pressed.
            Assert.False(GameHost.Service<IAPService>().IsStoreOpen());
            GameHost.Press(offer, "ConfirmButton");
            Hidden(host, offer);

            Assert.True(GameHost.Service<IAPService>().IsStoreOpen());
            // The refused purchase withdrew no Premium.
            Assert.Equal(premium, bank.GetBalance("Premium", "DefaultPlayerBank"));
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void RealMoneyPurchaseGrantsNothingUnpaidAndDepositsTheContentsWhenPaid()
        {
            GameHost host = BootWithDialogs();
            // The product is registered and billing initialised before the store opens. The first
            // attempt, made before any purchase result is set, is expected to fail and change no
            // balance.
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
            // The gains line up with currencies by index: 50 Premium, 500 Grind, and 2 each of HP,
            // Hoover and Seeker.
            int[] gained = { 50, 500, 2, 2, 2 };
            Assert.Equal(before.Select((b, i) => b + gained[i]), currencies.Select(c => bank.GetBalance(c, "DefaultPlayerBank")));
            Assert.True(GameHost.Service<FirstEncounterService>().IsEncountered("StarterPackIAP"));
            // Both attempts reached the purchase call, but only the paid one was reported.
            Assert.Equal(new[] { k_starterPackStoreId, k_starterPackStoreId }, PsdkTestControls.PurchaseCalls);
            Assert.Equal(k_starterPackStoreId, PsdkTestControls.ReportedPurchases.Single().ProductId);

            // Closing the dialog plays the reward ceremony.
            GameHost.Press(result, "ConfirmButton");
            Hidden(host, result);
            // Ninety frames let the reward ceremony run, so any error it logs is caught by the
            // final check.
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
            // The main camera is added again before the store opens, as BootWithDialogs does after
            // the first boot.
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            Assert.False(GameHost.Service<AdsService>().AreAdsEnabled());
            OpenStoreAt(host, "IAPGrind_0");
            // With ads off, the no-ads card is no longer among the store's cards.
            Assert.DoesNotContain(Object.FindObjectOfType<StoreUIView>().GetComponentsInChildren<StoreElementUIView>(), card => card.GetIapData().m_id == "IAPNoAds");
            Assert.Empty(host.m_errors);
        }

        [Fact]
        public void RushCostGrowsWithTimeLeftAndFloorCostPerFloor()
        {
            GameHost.Boot();
            HotelDataService hotel = GameHost.Service<HotelDataService>();

            // Rush cost by seconds left: 30 s costs 1, 1830 s costs 6, and a week (604800 s) costs
            // 120. The cost rises with time, but far more slowly than the time does.
            int[] rushCosts = new[] { 30, 61, 1830, 3600, 45000, 86400, 604800 }.Select(hotel.GetRenovationRushCost).ToArray();
            Assert.Equal(new[] { 1, 2, 6, 10, 25, 40, 120 }, rushCosts);
            // Floor cost rises by 500 per floor, starting from 1000 for floor 1.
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

        /// <summary>
        /// Opens the store and returns the card of the offer once the offers show (the store
        /// waits for billing to answer, on a later frame).
        /// </summary>
        private static StoreElementUIView OpenStoreAt(GameHost host, string iapId)
        {
            GameHost.Service<IAPService>().ShowStore(IAPType.Premium);
            StoreUIView store = Object.FindObjectOfType<StoreUIView>();
            // The offers panel is the parent of CategoriesContainer, and the cards are searched
            // only once it has turned active.
            GameObject offers = store.CategoriesContainer.parent.gameObject;
            Assert.True(host.RunUntil(() => offers.activeSelf));
            return store.GetComponentsInChildren<StoreElementUIView>()
                .Single(card => card.GetIapData().m_id == iapId);
        }

        /// <summary>Waits for the dialog to be presented (its show clip's event marks it revealed).</summary>
        internal static T Shown<T>(GameHost host) where T : GothDialogView
        {
            T dialog = null;
            // The assignment inside the condition keeps the found dialog, so it is returned
            // without a second search. IsRevealed must also be true, so a dialog still animating
            // in is not returned.
            Assert.True(host.RunUntil(() => (dialog = Object.FindObjectOfType<T>()) != null && dialog.IsRevealed()));
            return dialog;
        }

        /// <summary>Waits for the dialog's hide clip to end and the dialog to go.</summary>
        internal static void Hidden(GameHost host, GothDialogView dialog)
        {
            // A destroyed Unity object compares equal to null, so both a destroyed dialog and a
            // deactivated one count as hidden.
            Assert.True(host.RunUntil(() => dialog == null || !dialog.gameObject.activeSelf));
        }

        private static string Title(SingleButtonDialog dialog)
        {
            // Reads the text of the dialog's Title child, which these tests expect to be Purchase
            // Complete or Purchase Failed.
            return dialog.transform.Find("Title").GetComponent<TMPro.TextMeshProUGUI>().text;
        }
    }
}
