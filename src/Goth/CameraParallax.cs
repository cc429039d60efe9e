/*
 * Shifts its own transform by a per-axis fraction of each frame's camera movement, making a
 * parallax layer. Enable records the camera's position as a baseline. LateUpdate then adds the
 * camera's change since the previous frame, scaled by m_movementScale, and stores the new
 * baseline. The z position is never changed.
 */
using DG.Tweening;
using UnityEngine;

namespace Goth
{
    public sealed class CameraParallax : MonoBehaviour
    {
        #region Public methods

        public void Enable(Camera camera)
        {
            m_camera = camera;
            // Seeding the baseline here stops the first LateUpdate from applying the camera's
            // whole distance from an older position as a jump.
            m_cameraPreviousPosition = m_camera.transform.position;
            m_active = true;
        }

        public void Disable()
        {
            m_active = false;
        }

        public void SetMovementScale(Vector2 movementScale)
        {
            // Each axis scales the camera's movement: 1 moves with it, 0 stays put, negative
            // values move against it.
            m_movementScale = movementScale;
        }

        #endregion // Public methods

        #region MonoBehaviour overrides

        private void Awake()
        {
            // When m_startActive is set, the camera must already be assigned in the inspector;
            // otherwise only an error is logged and the layer stays inactive.
            if (m_startActive)
            {
                if (m_camera == null)
                {
                    Debug.LogError("Camera is null when trying to activate on awake");
                }
                else
                {
                    Enable(m_camera);
                }
            }
        }

        private void LateUpdate()
        {
            if (m_active)
            {
                Vector3 difference = m_camera.transform.position - m_cameraPreviousPosition;
                Vector3 newPosition = transform.position;
                // Example: a scale of (0.5, 0) and a camera move of (2, 3) shift the layer by (1,
                // 0).
                newPosition.x += difference.x * m_movementScale.x;
                newPosition.y += difference.y * m_movementScale.y;
                transform.position = newPosition;

                m_cameraPreviousPosition = m_camera.transform.position;
            }
        }

        #endregion // MonoBehaviour overrides

        #region Editor fields

        [SerializeField] private bool m_startActive = false;
        [SerializeField] private Vector2 m_movementScale = Vector2.one;
        [SerializeField] private Camera m_camera;

        #endregion Editor fields

        #region Fields

        private bool m_active = false;
        private Vector3 m_cameraPreviousPosition;

        #endregion // Fields
    }
}
