/*
 * Drives a breath projectile through the shared projectile state machine and leaves its movement
 * and timing to the view. Firing faces the character's way and has the view play the breath. The
 * view's finish callback requests Reload, and its fade callback then requests Idle, which returns
 * the item to the pool.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;

namespace Goth
{
    public sealed class BugBreathController : ProjectileController
    {
        public BugBreathController(LocalDirector localDirector, BugBreathView view) : base(localDirector, view)
        {
            m_view = view;
        }

        public BugBreathView m_view { get; private set; }

        public void Initialise(PooledItem pooledItem, Character character, float throwDistance, float lifeSpan)
        {
            m_pooledItem = pooledItem;
            m_view.Initialise(throwDistance, lifeSpan);

            // Runs last so that the view already has its distance and life span when the base
            // moves the machine to Ready.
            Initialise(pooledItem, character);
        }

        protected override void StartFiredState()
        {
            SetFaceDirection(m_character.IsFacingRight);
            m_analyticsService.IncreaseParamCount("projectilesUsed", 1);

            // Take action on Breath having finished
            m_view.Fire(m_spawnPosition, () => m_fsm.ExecuteAction<ProjectileControllerFSMDescriptor.Action>(ProjectileControllerFSMDescriptor.Action.Reload),
                m_character.IsFacingRight);
        }

        protected override void StopFiredState()
        {
            m_view.StopTweens();
        }

        protected override void StartReloadingState()
        {
            // Wait on Breath finishing spawning
            m_view.Reload(() => m_fsm.ExecuteAction<ProjectileControllerFSMDescriptor.Action>(ProjectileControllerFSMDescriptor.Action.Idle));
        }

        /// <summary>
        /// Left empty so that Reloading lasts until the fade callback, instead of the base's
        /// immediate Idle.
        /// </summary>
        protected override void UpdateReloadingState()
        {
        }

        protected override void StopReloadingState()
        {
            base.StopReloadingState();
            m_view.StopTweens();
        }
    }
}
