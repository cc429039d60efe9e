/*
 * A base view that passes Unity's 2D trigger and visibility callbacks to the ObstacleController
 * given in Initialise. Until Initialise has run, the null checks drop every callback. Subclasses
 * that override Initialise call the base version to keep this forwarding.
 */
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Base obstacle view
    /// </summary>
    public abstract class ObstacleView : MonoBehaviour
    {
        /// <summary>
        /// Null until Initialise. Each callback below checks for it.
        /// </summary>
        private ObstacleController m_obstacleController;

        #region Interface

        public virtual void Initialise(ObstacleController obstacleController, ObstacleImportData importData)
        {
            m_obstacleController = obstacleController;
        }

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Unity only sends trigger messages when one of the colliders is a trigger and a
        /// Rigidbody2D is involved.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D targetCollider)
        {
            if (m_obstacleController != null)
            {
                m_obstacleController.HandleCollisionEnter2D(targetCollider);
            }
        }

        private void OnTriggerStay2D(Collider2D targetCollider)
        {
            if (m_obstacleController != null)
            {
                m_obstacleController.HandleCollisionStay2D(targetCollider);
            }
        }

        private void OnTriggerExit2D(Collider2D targetCollider)
        {
            if (m_obstacleController != null)
            {
                m_obstacleController.HandleCollisionExit2D(targetCollider);
            }
        }

        /// <summary>
        /// Unity calls this when a renderer on this object starts being seen by any camera. That
        /// includes the scene view camera in the editor.
        /// </summary>
        private void OnBecameVisible()
        {
            if (m_obstacleController != null)
                m_obstacleController.OnBecameVisible();
        }

        private void OnBecameInvisible()
        {
            if (m_obstacleController != null)
                m_obstacleController.OnBecameInvisible();
        }

        #endregion
    }
}
