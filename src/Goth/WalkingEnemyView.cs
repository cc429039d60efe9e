/*
 * Walking enemy view: idle does nothing, fall, land and hurt go to InvalidStateError, and reviving
 * restarts the Run animation after the base revive.
 */
using System;

namespace Goth {
    public sealed class WalkingEnemyView : EnemyView {
        public override void TriggerIdle() {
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
            TriggerRun();
        }
    }
}
