// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the component that damages the Health it touches.
using System;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Damages whatever Health enters or stays in this object's trigger, while enabled and active.
    /// OnStartTouch is raised when a damageable object starts touching; then
    /// OnCollideWithDamageable applies DamageCaused (the Health's invincibility window stops
    /// repeated hits). The object itself and the owner set by a Projectile are never damaged.
    /// </summary>
    public class DamageOnTouch : MonoBehaviour
    {
        /// the damage dealt on each hit
        public int DamageCaused = 10;

        /// Raised when a damageable object starts touching.
        public event Action OnStartTouch;

        /// the object that fired this (a projectile's shooter), never damaged
        public GameObject Owner { get; set; }

        protected Health _colliderHealth;

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            Colliding(collider, true);
        }

        protected virtual void OnTriggerStay2D(Collider2D collider)
        {
            Colliding(collider, false);
        }

        protected virtual void Colliding(Collider2D collider, bool startTouch)
        {
            if (!enabled || !gameObject.activeInHierarchy || collider == null)
            {
                return;
            }

            GameObject other = collider.gameObject;
            if (other == gameObject || (Owner != null && other == Owner))
            {
                return;
            }

            Health health = other.GetComponent<Health>();
            if (health == null)
            {
                health = other.GetComponentInParent<Health>();
            }
            if (health == null || !health.enabled || health.gameObject == gameObject)
            {
                return;
            }

            _colliderHealth = health;

            if (startTouch)
            {
                Action onStartTouch = OnStartTouch;
                if (onStartTouch != null)
                {
                    onStartTouch();
                }
            }

            OnCollideWithDamageable(health);
        }

        /// <summary>
        /// Deals DamageCaused to the touched Health.
        /// </summary>
        protected virtual void OnCollideWithDamageable(Health health)
        {
            health.Damage(DamageCaused, gameObject);
        }
    }
}
