/*
 * Flying enemy view: fall and land go to InvalidStateError, and reviving restarts Run after the
 * base revive.
 */
namespace Goth {
    public sealed class FlyingEnemyView : EnemyView {
        public override void TriggerFalling() {
            InvalidStateError("Jump_Fall");
        }

        public override void TriggerGrounded() {
            InvalidStateError("Jump_Land");
        }

        public override void OnRevive() {
            base.OnRevive();
            TriggerRun();
        }
    }
}
