/*
 * Animation view for a stationary enemy that only idles and attacks. Run, fall and land requests
 * go to InvalidStateError, and the serialized DamageOnTouch and Character are exposed read-only.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth {
    public sealed class BlockerEnemyView : EnemyView {
        [SerializeField] DamageOnTouch m_damageOnTouch;
        [SerializeField] Character m_character;

        public DamageOnTouch DamageOnTouch => m_damageOnTouch;
        public Character Character => m_character;

        void Awake() {
        }

        public override void TriggerIdle() {
            TriggerAnimation("Idle_01", null, 0);
        }

        public void TriggerAttack() {
            // TriggerIdle is passed as the completion callback, so Idle_01 resumes once Attack
            // ends.
            TriggerAnimation("Attack", TriggerIdle, 0);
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
    }
}
