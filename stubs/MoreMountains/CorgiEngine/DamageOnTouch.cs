// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the component that damages the Health it touches.
using System;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Damages the Health it touches: OnStartTouch would be raised when a damageable object
    /// starts touching, then OnCollideWithDamageable applies DamageCaused. No physics runs here,
    /// so nothing touches it.
    /// </summary>
    public class DamageOnTouch : MonoBehaviour
    {
        /// the damage dealt on each hit
        public int DamageCaused = 10;

        /// Raised when a damageable object starts touching.
        public event Action OnStartTouch;

        protected Health _colliderHealth;

        /// <summary>
        /// Deals DamageCaused to the touched Health.
        /// </summary>
        protected virtual void OnCollideWithDamageable(Health health)
        {
            health.Damage(DamageCaused, gameObject);
        }
    }
}
