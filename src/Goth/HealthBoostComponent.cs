/*
 * Keeps a character at full health on pickup and after every revive. Initialise heals by
 * DefaultHealth right away and subscribes to OnRevive to heal again, and OnDestroy unsubscribes.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public sealed class HealthBoostComponent : MonoBehaviour
    {
        private Health m_health;

        private void OnDestroy()
        {
            if (m_health != null)
            {
                m_health.OnRevive -= OnRevive;
                m_health = null;
            }
        }

        public void Initialise(Health characterHealth)
        {
            m_health = characterHealth;
            m_health.Heal(m_health.DefaultHealth);

            m_health.OnRevive += OnRevive;
        }

        private void OnRevive()
        {
            m_health.Heal(m_health.DefaultHealth);
        }
    }
}
