/*
 * A trigger area that pulls the level camera toward a focus transform while a collider tagged
 * Player is inside. It adds the focus point with its weight on enter and removes it on exit.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class CameraFocusVolume : MonoBehaviour
    {
        private LevelCameraController m_camera;
        private Transform m_focusObject;
        private float m_weight = 1f;

        /// <summary>
        /// Call this before the player can touch the volume, because both trigger handlers use
        /// m_camera.
        /// </summary>
        public void Initialise(LevelCameraController camera, Transform focusObject, float weight)
        {
            m_camera = camera;
            m_focusObject = focusObject;
            m_weight = weight;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Player"))
            {
                m_camera.AddFocusPoint(m_focusObject, m_weight);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.CompareTag("Player"))
            {
                m_camera.RemoveFocusPoint(m_focusObject);
            }
        }
    }
}
