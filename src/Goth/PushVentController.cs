using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// A vent that blows instead of burning: it cycles like every vent, and while it is open its
    /// push collider (enabled by PushVentView only then) adds the import data's force, along the
    /// vent's facing, to every Corgi controller staying in it.
    /// </summary>
    public sealed class PushVentController : VentController, IForceApplicator
    {
        private PushVentView m_pushVentView = null;

        public PushVentController(LocalDirector localDirector, PushVentView view, ObstacleImportData importData, ObstacleData obstacleData)
            : base(localDirector, view, importData, obstacleData)
        {
            m_pushVentView = view;
        }

        #region IForceApplicator

        /// <summary>
        /// The vent blows along its own up axis, which VentView turns to the import direction
        /// (Up, Left, Down, Right), scaled by the import force.
        /// </summary>
        public Vector2 GetForceToApply()
        {
            Vector2 direction = m_pushVentView.transform.up;
            return direction.normalized * m_importData.m_force;
        }

        #endregion

        #region ObstacleController overrides

        public override void HandleCollisionStay2D(Collider2D targetCollider)
        {
            // Reached only while the push collider is live, i.e. while the vent is open. The
            // search starts on the collider's own object, so a character touching through a child
            // collider is pushed too.
            CorgiController controller = targetCollider.GetComponentInParent<CorgiController>();
            if (controller == null)
            {
                return;
            }

            controller.AddForce(GetForceToApply());
        }

        #endregion

        #region VentController overrides

        protected override void PlaySfx()
        {
            Vector3 position = m_pushVentView.transform.position;
            position.z = 0;
            m_loopingAudio = m_audioService.Play3DSound(AudioKeys.Sfx.k_pushVentOn, position);
        }

        #endregion
    }
}
