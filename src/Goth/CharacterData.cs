/*
 * Abstract base for character metadata: it holds the prefab path, health values, weapon names and
 * invincibility duration behind protected setters, and leaves the id and serialisation to
 * subclasses.
 */
using CoreFramework.Json;
using UnityEngine;
using CoreFramework;

namespace Goth
{
    public abstract class CharacterData : IMetaDataSerializable
    {
        /// <summary>
        /// Protected key names that subclasses can use to read each field from metadata.
        /// </summary>
        protected const string k_keyPrefab = "Prefab";
        protected const string k_keyStartHP = "StartHP";
        protected const string k_keyMaxHP = "MaxHP";
        protected const string k_keyDefaultHP = "DefaultHP";
        protected const string k_keyWeapon = "Weapon";
        protected const string k_keyWeaponAttachment = "WeaponAttachment";
        protected const string k_keyInvincibilityDuration = "InvincibilityDuration";

        public string m_prefabPath { get; protected set; }

        /// <summary>
        /// CharacterController copies these three and the invincibility duration into the Health
        /// component at construction.
        /// </summary>
        public int m_startHealth { get; protected set; }
        public int m_maxHealth { get; protected set; }
        public int m_defaultHealth { get; protected set; }

        public string m_weapon { get; protected set; }

        public string m_weaponAttachmentName { get; protected set; }

        public float m_invincibilityDuration { get; protected set; }

        public abstract string m_id { get; set; }
        public abstract void Deserialize(object data);
        public abstract object Serialize();
    }
}
