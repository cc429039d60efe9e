/*
 * View for an enemy that hides in a box and comes out to shoot. Start turns off touch damage and
 * stomping, and Initialise plays the looping Inside_Box with health damage disabled. Appear runs
 * Exit_Box and then idles, Shoot plays Attack, and Disappear runs Enter_Box and switches the
 * components off again.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth {
    public sealed class ShootingEnemyView : EnemyView {
        const string k_enterBox = "Enter_Box";
        const string k_exitBox = "Exit_Box";
        const string k_insideBox = "Inside_Box";

        static readonly HashSet<string> k_loopingAnimations = new HashSet<string> {
        "Idle_01",
        "Inside_Box"
    };

        [SerializeField] CollisionComponent m_collisionComponent;
        [SerializeField] DamageOnTouch m_damageOnTouch;
        [SerializeField] Stompable m_stompable;
        [SerializeField] Character m_character;
        [SerializeField] Health m_health;

        public override HashSet<string> LoopingAnimations => k_loopingAnimations;
        public Character Character => m_character;
        public CollisionComponent CollisionComponent => m_collisionComponent;

        protected override void Start() {
            base.Start();
            // Touch damage and stomping stay off until Appear, so the hidden enemy neither hurts
            // the player nor can be stomped.
            m_damageOnTouch.enabled = false;
            m_stompable.enabled = false;
        }

        public void Initialise() {
            TriggerInsideBox();
        }

        public void Appear() {
            // Stomping is enabled at once, but touch damage is enabled only after Exit_Box
            // finishes, together with the return to idle.
            m_stompable.enabled = true;
            TriggerExitBox(() => {
                TriggerIdle();
                m_damageOnTouch.enabled = true;
            });
        }

        public void Disappear(Action onComplete) {
            // onComplete must not be null, because it is called with Invoke once Enter_Box
            // finishes and both components are disabled.
            TriggerEnterBox(() => {
                m_damageOnTouch.enabled = false;
                m_stompable.enabled = false;
                onComplete.Invoke();
            });
        }

        public void Shoot(Action onComplete = null) {
            TriggerProjectile(onComplete);
        }

        public override void TriggerProjectile(Action callback = null) {
            TriggerAnimation("Attack", callback, 0);
        }

        public override void TriggerIdle() {
            TriggerAnimation("Idle_01", null, 0);
        }

        public override void TriggerDeath(Action callback = null) {
            TriggerAnimation("Destroyed", callback, 0);
        }

        public void TriggerExitBox(Action onComplete = null) {
            // Health damage is enabled as the exit animation starts; TriggerInsideBox is where it
            // gets disabled.
            m_health.DamageEnabled();
            TriggerAnimation(k_exitBox, onComplete, 0);
        }

        public void TriggerEnterBox(Action onComplete = null) {
            TriggerAnimation(k_enterBox, onComplete, 0);
        }

        public void TriggerInsideBox() {
            m_health.DamageDisabled();
            TriggerAnimation(k_insideBox, null, 0);
        }
    }
}
