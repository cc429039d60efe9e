using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;

namespace Goth
{
    /// <summary>
    /// Weapon settings read from JSON metadata, one file per weapon named after its id (for
    /// example "MavisWeapon"). Characters and enemies name their weapon by this id.
    /// </summary>
    public sealed class WeaponData : IMetaDataSerializable
    {
        private const string k_keyProjectilePrefab = "ProjectilePrefab";
        private const string k_keyHitParticle = "HitParticle";
        private const string k_keyMaxSpawn = "MaxSpawn";
        private const string k_keyTimeBetweenUses = "TimeBetweenUses";
        private const string k_keyUnlimitedAmmo = "UnlimitedAmmo";
        private const string k_keyWeaponPower = "WeaponPower";
        private const string k_keyDuration = "Duration";

        private const int k_defaultMaxSpawn = 1;

        #region Public Properties

        public string m_id { get; set; }

        /// <summary>
        /// Resources path of the projectile prefab: a ProjectileView, or the HankHandView and
        /// BugBreathView of the HankWeapon and PedroWeapon.
        /// </summary>
        public string m_projectilePrefab { get; private set; }

        /// <summary>
        /// Key of the LevelParticles pool effect spawned where a projectile hits; empty for none.
        /// </summary>
        public string m_hitParticle { get; private set; }

        /// <summary>
        /// Number of projectiles in the weapon's pool, so the most that can be live at once.
        /// </summary>
        public int m_maxSpawn { get; private set; }

        /// <summary>
        /// Seconds that must pass between two shots.
        /// </summary>
        public float m_timeBetweenUses { get; private set; }

        /// <summary>
        /// When true, shooting does not spend the "PhlegmBall" ammo currency.
        /// </summary>
        public bool m_unlimitedAmmo { get; private set; }

        /// <summary>
        /// Throw distance of the HankWeapon and PedroWeapon projectiles.
        /// </summary>
        public float m_weaponPower { get; private set; }

        /// <summary>
        /// Lifespan in seconds of the PedroWeapon projectile.
        /// </summary>
        public float m_duration { get; private set; }

        #endregion

        #region Public Methods

        public object Serialize()
        {
            // Read-only data; it is never written back.
            return null;
        }

        /// <summary>
        /// ProjectilePrefab is required. The other keys default to no hit particle, a pool of one,
        /// no delay between shots, limited ammo, and no power or duration.
        /// </summary>
        public void Deserialize(object data)
        {
            Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);

            m_projectilePrefab = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(dictionary, k_keyProjectilePrefab));
            m_hitParticle = JsonWrapper.AsString(JsonWrapper.GetValueOrDefault(dictionary, k_keyHitParticle, string.Empty));
            m_maxSpawn = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(dictionary, k_keyMaxSpawn, k_defaultMaxSpawn));
            m_timeBetweenUses = JsonWrapper.AsFloat(JsonWrapper.GetValueOrDefault(dictionary, k_keyTimeBetweenUses, 0f));
            m_unlimitedAmmo = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(dictionary, k_keyUnlimitedAmmo, false));
            m_weaponPower = JsonWrapper.AsFloat(JsonWrapper.GetValueOrDefault(dictionary, k_keyWeaponPower, 0f));
            m_duration = JsonWrapper.AsFloat(JsonWrapper.GetValueOrDefault(dictionary, k_keyDuration, 0f));
        }

        #endregion
    }
}
