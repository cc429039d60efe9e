/*
 * Holds a playable character's tuning: health, movement, jumping, weapon, ammo, player type and
 * death-cloud colour, read from a JSON dictionary by Deserialize. Base CharacterData fields such
 * as prefab path, health values and invincibility duration are filled here too, using key
 * constants inherited from the base. Most keys are required through GetValueOrAssert.
 * Jump-from-fall defaults to true, weapon and attachment names to empty, max ammo to 1, and the
 * death-cloud colour is read only when its key is present. Serialize returns null, so the object
 * is load-only; PlayerFactory copies these values into engine components.
 */
using CoreFramework;
using CoreFramework.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public sealed class PlayerCharacterData : CharacterData
    {
        private const string k_keyJumps = "Jumps";
        private const string k_keyJumpHeight = "JumpHeight";
        private const string k_keyDoubleJumpHeight = "DoubleJumpHeight";
        private const string k_keyJumpFromFall = "JumpFromFall";
        private const string k_keyWalkSpeed = "WalkSpeed";
        private const string k_keyWallClinging = "WallClinging";
        private const string k_keyWallJumpForce = "WallJumpForce";
        private const string k_keyGravity = "Gravity";
        private const string k_keyAirAcceleration = "AirAcceleration";
        private const string k_keyMaxAmmo = "MaxAmmo";
        private const string k_keyPlayerType = "PlayerType";
        private const string k_keyDeathCloudColour = "DeathCloudColour";

        #region Public Properties

        /// <summary>
        /// Deserialize does not assign the id, so it has to be set from outside.
        /// </summary>
        public override string m_id { get; set; }

        public int m_jumps { get; private set; }
        public float m_jumpHeight { get; private set; }
        public float m_doubleJumpHeight { get; private set; }
        public bool m_jumpFromFall { get; private set; }
        public float m_walkSpeed { get; private set; }
        /// <summary>
        /// A float factor that PlayerFactory writes to the wall-clinging slow factor.
        /// </summary>
        public float m_wallClinging { get; private set; }
        /// <summary>
        /// Filled from the WallJumpForce key as a two-component vector, not from a key named after
        /// the property.
        /// </summary>
        public Vector2 m_wallJump { get; private set; }
        public float m_gravity { get; private set; }
        public float m_airAcceleration { get; private set; }
        public int m_maxAmmo { get; private set; }
        public PlayerType m_playerType { get; private set; }
        public Color m_deathCloudColour { get; private set; }

        #endregion

        #region Public Methods

        public override object Serialize()
        {
            return null;
        }

        public override void Deserialize(object data)
        {
            Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);

            m_prefabPath = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(dictionary, k_keyPrefab));
            m_startHealth = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dictionary, k_keyStartHP));
            m_maxHealth = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dictionary, k_keyMaxHP));
            m_defaultHealth = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dictionary, k_keyDefaultHP));
            m_invincibilityDuration = JsonWrapper.AsFloat(JsonWrapper.GetValueOrAssert(dictionary, k_keyInvincibilityDuration));
            m_jumps = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dictionary, k_keyJumps));
            m_jumpHeight = JsonWrapper.AsFloat(JsonWrapper.GetValueOrAssert(dictionary, k_keyJumpHeight));
            m_doubleJumpHeight = JsonWrapper.AsFloat(JsonWrapper.GetValueOrAssert(dictionary, k_keyDoubleJumpHeight));
            // True, which is also the default when the key is missing, lets PlayerFactory allow
            // jumping from a fall as well as from the ground.
            m_jumpFromFall = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(dictionary, k_keyJumpFromFall, true));
            m_walkSpeed = JsonWrapper.AsFloat(JsonWrapper.GetValueOrAssert(dictionary, k_keyWalkSpeed));
            m_wallClinging = JsonWrapper.AsFloat(JsonWrapper.GetValueOrAssert(dictionary, k_keyWallClinging));
            m_wallJump = JsonWrapper.AsVector2(JsonWrapper.GetValueOrAssert(dictionary, k_keyWallJumpForce));
            m_gravity = JsonWrapper.AsFloat(JsonWrapper.GetValueOrAssert(dictionary, k_keyGravity));
            m_airAcceleration = JsonWrapper.AsFloat(JsonWrapper.GetValueOrAssert(dictionary, k_keyAirAcceleration));

            // Optional values.
            m_weapon = JsonWrapper.AsString(JsonWrapper.GetValueOrDefault(dictionary, k_keyWeapon, string.Empty));
            // Left empty when missing; PlayerFactory skips the whole weapon setup when this name
            // is empty.
            m_weaponAttachmentName = JsonWrapper.AsString(JsonWrapper.GetValueOrDefault(dictionary, k_keyWeaponAttachment, string.Empty));
            // Defaults to 1. PlayerFactory uses it as the PhlegmBall maximum in the level account.
            m_maxAmmo = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(dictionary, k_keyMaxAmmo, 1));
            // Required even though it sits among the optional reads; the stored value is converted
            // to the PlayerType enum.
            m_playerType = JsonWrapper.AsEnum<PlayerType>(JsonWrapper.GetValueOrAssert(dictionary, k_keyPlayerType));

            // When the key is absent the colour keeps its struct default of all-zero components,
            // meaning transparent black. The presence check lets a plain GetValue read it.
            if (dictionary.ContainsKey(k_keyDeathCloudColour))
            {
                m_deathCloudColour = JsonWrapper.AsColor(JsonWrapper.GetValue(dictionary, k_keyDeathCloudColour));
            }
        }

        #endregion
    }
}
