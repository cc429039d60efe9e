/*
 * Holds the string keys for kinds of level element, from spawns and bounds to triggers and
 * collectibles, plus one tag name.
 */
namespace Goth
{
    public static class CorgiIdentifiers
    {
        public const string k_keyPlayerSpawn = "PlayerSpawn";
        public const string k_keyEnemySpawn = "EnemySpawn";
        public const string k_keyLevelBounds = "LevelBounds";
        public const string k_keyReactivePlatform = "ReactivePlatform";
        public const string k_keyLevelEnd = "LevelEnd";
        public const string k_keyTrigger = "Trigger";
        public const string k_keyDeathVolume = "DeathVolume";
        public const string k_keyDamageVolume = "DamageVolume";
        public const string k_keyBouncer = "Bouncer";
        public const string k_keyMysteryBox = "MysteryBox";
        public const string k_keyCollectible = "Collectible";
        public const string k_keyObstacle = "Obstacle";
        public const string k_keyChaserDecoy = "ChaserDecoy";
        public const string k_keyTutorialTrigger = "TutorialTrigger";

        /// <summary>
        /// Its text, "Player", is the name of the tag Unity provides by default in every project.
        /// </summary>
        public const string k_tagPlayer = "Player";
    }
}
