/*
 * View for a static spiked enemy that switches between a looping Idle_01 and a looping Attack as a
 * Player-tagged collider enters, stays in or leaves its attack radius. It exposes its
 * DamageOnTouch for StaticSpikedEnemyController. Run, fall, land and hurt go to InvalidStateError.
 */
using System;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth {
    public sealed class StaticSpikedEnemyView : EnemyView {
        [SerializeField] DamageOnTouch m_damageOnTouch;

        readonly HashSet<string> k_loopingAnimations = new HashSet<string> { "Idle_01", "Attack" };

        /// <summary>
        /// True from TriggerProjectile until TriggerIdle. It keeps Enter and Stay from restarting
        /// Attack, and lets Exit act only during an attack.
        /// </summary>
        bool m_attacking;

        public override HashSet<string> LoopingAnimations => k_loopingAnimations;
        public DamageOnTouch DamageOnTouch => m_damageOnTouch;

        void Awake() {
        }

        public void OnAttackRadiusEnter(Collider2D collision) {
            if (m_attacking) return;
            if (!collision.CompareTag("Player")) return;

            TriggerProjectile();
        }

        public void OnAttackRadiusStay(Collider2D collision) {
            if (m_attacking) return;
            if (!collision.CompareTag("Player")) return;

            TriggerProjectile();
        }


        public void OnAttackRadiusExit(Collider2D collision) {
            if (!m_attacking) return;
            if (!collision.CompareTag("Player")) return;

            TriggerIdle();
        }

        public override void TriggerIdle() {
            m_attacking = false;
            TriggerAnimation("Idle_01", null, 0);
        }

        public override void TriggerProjectile(Action callback = null) {
            m_attacking = true;
            TriggerAnimation("Attack", callback, 0);
        }

        public override void TriggerRun() {
            InvalidStateError("Run");
        }

        public override void TriggerFalling() {
            InvalidStateError("Jump_Fall");
        }

        public override void TriggerGrounded() {
            InvalidStateError("Jump_Land");
        }

        public override void TriggerHurt(Action onComplete = null) {
            InvalidStateError("Hurt");
        }

        public override void OnRevive() {
            // Revive ends in Idle_01 with m_attacking cleared, whatever state the enemy died in.
            base.OnRevive();
            TriggerIdle();
        }
    }
}
