namespace Goth
{
    /// <summary>
    /// How the last selected category is handled.
    /// </summary>
    public enum LastCategoryMode
    {
        /// <summary>
        /// Values are explicit so that a stored or serialised setting keeps its meaning if members
        /// are reordered or added.
        /// </summary>
        Keep = 0,
        Override = 1,
    }

    /// <summary>
    /// Placement of a light.
    /// </summary>
    public enum LightType
    {
        Top = 0,
        Bottom = 1,
    }

    /// <summary>
    /// Notification levels for loot boxes.
    /// </summary>
    public enum LootBoxNotifications
    {
        None = 0,
        OnePlus = 1,
        TwoPlus = 2,
    }

    /// <summary>
    /// The kind of an obstacle.
    /// </summary>
    public enum ObstacleArchetype
    {
        None = 0,
        Spikes = 1,
        Crusher = 2,
        Stomper = 3,
        DamageVent = 4,
        PushVent = 5,
    }

    /// <summary>
    /// How an obstacle is activated.
    /// </summary>
    public enum ObstacleBehaviour
    {
        None = 0,
        Triggered = 1,
        Continuous = 2,
    }

    /// <summary>
    /// The playable characters.
    /// </summary>
    public enum PlayerType
    {
        /// <summary>
        /// None and All are not characters; code that lists the playable characters has to skip
        /// these two values.
        /// </summary>
        None = 0,
        All = 1,
        Mavis = 2,
        Hank = 3,
        Wendy = 4,
        Pedro = 5,
    }

    /// <summary>
    /// The behaviour of a reactive platform.
    /// </summary>
    public enum ReactivePlatformType
    {
        Reactive = 0,
        Falling = 1,
        Crumbling = 2,
        Fading = 3,
        Moving = 4,
    }

    /// <summary>
    /// The sorting layers used for rendering.
    /// </summary>
    public enum SortingLayerName
    {
        Background = 0,
        Background2 = 1,
        Background3 = 2,
        Background4 = 3,
        Background5 = 4,
        Background6 = 5,
        Background7 = 6,
        Background8 = 7,
        /// <summary>
        /// The gaps between values leave room to insert new layers without renumbering; the value
        /// sets the order, so a higher value sits in front of a lower one.
        /// </summary>
        LightMood = 27,
        DeathVolume = 28,
        Default = 29,
        Platforms = 30,
        PlatformOverlays = 35,
        Assistants = 40,
        Enemies = 50,
        Collectibles = 60,
        BackParticles = 65,
        Player = 70,
        Projectiles = 75,
        VisibleParticles = 80,
        DecorFront = 84,
        DecorFront2 = 85,
        DecorFront3 = 86,
        Foreground = 90,
        Foreground2 = 91,
        UI = 100,
    }

    /// <summary>
    /// When an object is spawned.
    /// </summary>
    public enum SpawnTimeType
    {
        OnCreation = 0,
        OnScreen = 1,
        OnTrigger = 2,
    }

    /// <summary>
    /// How a special offer is paid for.
    /// </summary>
    public enum SpecialOfferCostType
    {
        /// <summary>
        /// Zero is Unavailable, so a default or unset cost type reads as an offer that cannot be
        /// bought.
        /// </summary>
        Unavailable = 0,
        Iap = 1,
        Rv = 2,
        Keys = 3,
        Premium = 4,
        Free = 5,
    }

    /// <summary>
    /// The rarity of a special offer item.
    /// </summary>
    public enum SpecialOfferItemRarity
    {
        Common = 0,
        Rare = 1,
        Epic = 2,
    }

    /// <summary>
    /// The picture shown for a special offer.
    /// </summary>
    public enum SpecialOfferPicture
    {
        StarterPack = 0,
        HeroesPack = 1,
        TimedLootbox = 2,
        KeysLootbox = 3,
        PremiumLootbox = 4,
    }
}
