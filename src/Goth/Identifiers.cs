/*
 * Holds the fixed names for pooled particle effects, object pool pages and scenes as string
 * constants, plus one integer for animation events. These values are compile-time constants, so C#
 * copies them into the code that uses them. Changing a value means rebuilding every assembly that
 * reads it, and the value must still match the name given where the pool, page or scene is set up.
 */
namespace Goth
{
    /// <summary>
    /// Identifiers for pooled particle effects.
    /// </summary>
    public static class ParticleIdentifiers
    {
        public const string k_dustLanding = "DustLanding";
        public const string k_phlegmBallHit = "PhlegmBallHit";
        public const string k_itemCollection = "ItemCollection";
        public const string k_deathCloud = "DeathCloud";
        public const string k_slimeSplash = "SlimeSplash";
        public const string k_endLevelCelebration = "EndLevelCelebration";
        public const string k_platformAppearing = "PlatformAppearing";
        public const string k_platformFading = "PlatformFading";
        /// <summary>
        /// The value drops the VFX suffix that the constant name carries, so a lookup uses
        /// "DoubleJump".
        /// </summary>
        public const string k_doubleJumpVFX = "DoubleJump";
        public const string k_collectibleReveal = "CollectibleReveal";
    }

    /// <summary>
    /// Identifiers for object pool pages.
    /// </summary>
    public static class PooledObjectIdentifiers
    {
        /// <summary>
        /// Page names are a separate set of strings from the particle names above.
        /// </summary>
        public const string k_pageIDLevelParticles = "LevelParticles";
        public const string k_pageIDLevelCollectibles = "LevelCollectibles";
    }

    /// <summary>
    /// Identifiers for scenes.
    /// </summary>
    public static class SceneIdentifiers
    {
        public const string k_sceneLevelSelect = "LevelSelect";
        public const string k_sceneLevel = "Level";
        public const string k_sceneHotel = "Hotel";
        public const string k_sceneSplash = "Splash";
        public const string k_sceneLanding = "Landing";
    }

    /// <summary>
    /// Identifiers for animation events.
    /// </summary>
    public static class SpineIdentifiers
    {
        /// <summary>
        /// This is an integer rather than a string, unlike every other identifier in this file.
        /// </summary>
        public const int k_eventAudioTrigger = 1;
    }
}
