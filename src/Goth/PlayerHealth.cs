/*
 * Player health that adds a one-hit shield. Start instantiates the shield prefab as a child and
 * caches its component, so AddShield, Damage and Kill all need Start to have run. The shield
 * absorbs the next hit in place of losing health, and m_shieldActive follows the shield
 * component's state.
 */
using UnityEngine;
using CoreFramework;
using MoreMountains.CorgiEngine;

namespace Goth
{
    public sealed class PlayerHealth : Health
    {
        // Public data
        public const string k_prefabPathShield = "Prefabs/PowerUps/Shield";

        /// <summary>
        /// Set when a shield is added, cleared when it breaks or the player dies.
        /// </summary>
        public bool m_shieldActive { get; private set; }

        // Private data
        private GameObject      m_shieldObject;
        private ShieldComponent m_shield;

        // Public methods
        public void AddShield()
        {
            // Don't reset timer if we've just picked up another shield - just stay shielded
            if(!m_shieldActive)
            {
                m_shieldActive = true;
                m_shield.SetActive(true);
            }
        }

        protected override void Start()
        {
            base.Start();

            m_shieldObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathShield, transform);
            m_shield = m_shieldObject.GetComponentOrAssert<ShieldComponent>();
        }

        public override void Damage(int damage, GameObject instigator)
        {
            // Damage only counts when the player is not invulnerable and still has health, for
            // both a shielded and an unshielded hit.
            if (!Invulnerable && CurrentHealth > 0)
            {
                // A shielded hit uses up the shield and deals no health damage.
                if (m_shield.IsActive())
                {
                    m_shield.SetActive(false);
                    m_shieldActive = false;

                    // With a positive invincibility duration, the broken shield also grants the
                    // same brief invulnerability a normal hit would.
                    if (InvincibilityDuration > 0f)
                    {
                        DamageDisabled();
                        StartCoroutine(DamageEnabled(InvincibilityDuration));
                    }
                }
                else
                {
                    base.Damage(damage, instigator);
                }
            }
        }

        public override void Kill(CauseOfDeath causeOfDeath = CauseOfDeath.Generic)
        {
            base.Kill(causeOfDeath);

            // The shield is turned off after death, so a respawned player starts without one.
            if (m_shield.IsActive())
            {
                m_shield.SetActive(false);
                m_shieldActive = false;
            }
        }
    }
}
