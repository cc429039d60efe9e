/*
 * View for a rushing enemy that caches its Character, CorgiController, CharacterHorizontalMovement
 * and Health in Awake through GetComponentOrAssert. Idle, sliding, fall and land do nothing, hurt
 * goes to InvalidStateError, and death plays Destroyed.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;

namespace Goth {
    public sealed class RushingEnemyView : EnemyView {
        public Character m_character { get; private set; }
        public CorgiController m_controller { get; private set; }
        public CharacterHorizontalMovement m_horizontalMovement { get; private set; }
        public Health m_health { get; private set; }

        /// <summary>
        /// The cached components are null until Awake runs, so other code should read them only
        /// after that.
        /// </summary>
        void Awake() {
            m_character = gameObject.GetComponentOrAssert<Character>();
            m_controller = gameObject.GetComponentOrAssert<CorgiController>();
            m_horizontalMovement = gameObject.GetComponentOrAssert<CharacterHorizontalMovement>();
            m_health = gameObject.GetComponentOrAssert<Health>();
        }

        // No particle animation
        public override void OnRevive() {
            // base.OnRevive is not called here. Instead, the skeleton returns to full alpha and
            // Reset runs before Run starts.
            SetSkeletonAlpha(1);
            Reset();
            TriggerRun();
        }

        public override void TriggerIdle() {
        }

        public override void TriggerSliding() {
        }

        // We don't want counterparts to fall or land
        public override void TriggerFalling() {
        }

        public override void TriggerGrounded() {
        }

        // No hurt animation
        public override void TriggerHurt(System.Action onComplete = null) {
            InvalidStateError("Hurt");
        }

        public override void TriggerDeath(System.Action callback = null) {
            TriggerAnimation("Destroyed", callback, 2);
        }
    }
}
