/*
 * Patrolling enemy view: idle, fall and land do nothing, hurt goes to InvalidStateError, and
 * reviving restarts Run after the base revive.
 */
using System;

namespace Goth {
    public sealed class PatrollingEnemyView : EnemyView {
        public override void TriggerIdle() {
        }

        public override void TriggerFalling() {
        }

        public override void TriggerGrounded() {
        }

        // No hurt animation
        public override void TriggerHurt(Action onComplete = null) {
            InvalidStateError("Hurt");
        }

        public override void OnRevive() {
            base.OnRevive();
            TriggerRun();
        }
    }
}
