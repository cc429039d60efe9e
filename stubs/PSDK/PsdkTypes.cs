// Stand-in for the publisher's SDK (TabTale PSDK): the enums and the purchase result its events carry.
namespace TabTale.Plugins.PSDK
{
    /// <summary>
    /// How the app came back from the background, as the app life-cycle manager reports it.
    /// </summary>
    public enum AppLifeCycleResumeState
    {
        ALCRS_NONE,
        ALCRS_NEW_SESSION,
        ALCRS_RESUME,
        ALCRS_RESTART_APP
    }

    /// <summary>
    /// The user's ads consent: personalised (PA) or non-personalised (NPA).
    /// </summary>
    public enum ConsentType
    {
        PA,
        NPA
    }

    /// <summary>
    /// Which consent form the remote configuration asks the game to show; NO_FORM means none,
    /// GAME_FORM the game's own consent dialog.
    /// </summary>
    public enum ConsentFormType
    {
        NO_FORM,
        GAME_FORM
    }
}

namespace TabTale
{
    /// <summary>
    /// The outcome of one store purchase (or of one restored item), carried by onBillingPurchased.
    /// </summary>
    public class PurchaseIAPResult
    {
        public PurchaseIAPResultCode result;
        public BillerErrors error;
        public PurchasedItem purchasedItem;
    }

    /// <summary>
    /// The store's description of the item a purchase result is about.
    /// </summary>
    public class PurchasedItem
    {
        public string id;
        public string localizedPrice;
        public string currency;
        public string receipt;
    }
}
