/*
 * Turns one enemy's metadata dictionary into typed fields on top of the shared character data.
 * Deserialize reads every value in one pass. Start health, max health, invincibility time and
 * death type go through GetValueOrAssert. The prefab, speed, score, collectible, weapon,
 * attachment and reset delay fields fall back to zero or an empty string when their key is absent.
 */
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;

namespace Goth
{
    public sealed class EnemyData : CharacterData
    {
        private const string k_keySpeed = "Speed";
        private const string k_keyScore = "Score";
        private const string k_keyCollectibleCount = "CollectibleCount";
        private const string k_keyCollectibleId = "CollectibleId";
        private const string k_keyResetDelay = "ResetDelay";

        /// <summary>
        /// The death type is read from a key whose name differs from its field, so metadata must
        /// use DeathTypeAnalytic.
        /// </summary>
        private const string k_keyDeathType = "DeathTypeAnalytic";

        public override string m_id { get; set; }
        public float m_speed { get; private set; }
        public int m_score { get; private set; }
        public int m_collectibleCount { get; private set; }
        public string m_collectibleId { get; private set; }
        public float m_resetDelay { get; private set; }
        public string m_deathType { get; private set; }

        public override object Serialize()
        {
            return null;
        }

        public override void Deserialize(object data)
        {
            Dictionary<string, object> dict = data.AsDictionary();

            // The prefab, health, invincibility and weapon keys are constants from the base class,
            // and their values are stored in base fields.
            m_prefabPath = dict.GetValueOrDefault(k_keyPrefab, string.Empty).AsString();
            m_startHealth = dict.GetValueOrAssert(k_keyStartHP).AsInt();
            m_maxHealth = dict.GetValueOrAssert(k_keyMaxHP).AsInt();
            m_invincibilityDuration = dict.GetValueOrAssert(k_keyInvincibilityDuration).AsFloat();
            m_speed = dict.GetValueOrDefault(k_keySpeed, 0f).AsFloat();
            m_score = dict.GetValueOrDefault(k_keyScore, 0).AsInt();
            m_collectibleCount = dict.GetValueOrDefault(k_keyCollectibleCount, 0).AsInt();
            m_collectibleId = dict.GetValueOrDefault(k_keyCollectibleId, string.Empty).AsString();
            m_weapon = dict.GetValueOrDefault(k_keyWeapon, string.Empty).AsString();
            m_weaponAttachmentName = dict.GetValueOrDefault(k_keyWeaponAttachment, string.Empty).AsString();

            m_resetDelay = dict.GetValueOrDefault(k_keyResetDelay, 0f).AsFloat();

            m_deathType = dict.GetValueOrAssert(k_keyDeathType).AsString();
        }
    }
}
