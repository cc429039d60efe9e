/*
 * View for a stationary shooter that attacks while a Player-tagged collider is in its attack
 * radius and idles otherwise. m_attacking is set by TriggerProjectile and cleared by TriggerIdle.
 * Run, fall, land and hurt go to InvalidStateError.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Goth {
    public sealed class StaticEnemyView : EnemyView {
        /// <summary>
        /// Attack loops here, so it keeps playing until TriggerIdle replaces it.
        /// </summary>
        readonly HashSet<string> k_loopingAnimations = new HashSet<string> { "Idle_01", "Attack" };

        bool m_attacking;

        public override HashSet<string> LoopingAnimations => k_loopingAnimations;

        public void OnAttackRadiusEnter(Collider2D collision) {
            // The m_attacking guard stops the Enter and Stay callbacks from restarting Attack
            // while it is already playing.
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
            // Exit returns to idle only when an attack is in progress and the leaving collider is
            // the player.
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
            base.OnRevive();
            TriggerIdle();
        }
    }
}
