/*
 * Shakes the object's local pose while any requested shake is active. AddShake records a duration
 * and magnitudes stamped with the current time. Each Update drops expired entries, then applies a
 * random offset and z rotation sized by the strongest remaining entry. Overlapping shakes do not
 * add up: the largest move magnitude and the largest rotate magnitude are chosen independently.
 * With no active shakes, the local position and rotation are reset every frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    [RequireComponent(typeof(Camera))]
    public sealed class CameraShake : MonoBehaviour
    {
        #region Constants

        /// <summary>
        /// This is only the initial list capacity; any number of shakes can be added.
        /// </summary>
        private const int k_defaultContainerSize = 4;

        #endregion // Constants

        #region Public methods

        public void AddShake(float duration, float moveMagnitude, float rotateMagnitude)
        {
            ShakeData shake = new ShakeData()
            {
                m_duration = duration,
                m_moveMagnitude = moveMagnitude,
                m_rotateMagnitude = rotateMagnitude,
                m_timeStarted = Time.time
            };
            m_data.Add(shake);
        }

        #endregion // Public methods

        #region MonoBehaviour overrides

        private void Awake()
        {
            m_transform = this.transform;
        }

        private void Update()
        {
            // Walking backwards lets RemoveAt run without skipping the entry that slides into the
            // removed slot. Expiry needs elapsed time strictly above the duration, so a
            // zero-duration shake still applies until Time.time moves past its start time.
            for (int i = m_data.Count - 1; i >= 0; --i)
            {
                if (Time.time - m_data[i].m_timeStarted > m_data[i].m_duration)
                {
                    m_data.RemoveAt(i);
                }
            }

            if (m_data.Count > 0)
            {
                float moveMagnitude = 0.0f;
                float rotateMagnitude = 0.0f;
                foreach (var data in m_data)
                {
                    // Example: shakes of (move 0.2, rotate 1) and (move 0.5, rotate 0) give move
                    // 0.5 and rotate 1. Because both start from zero, negative magnitudes are
                    // ignored.
                    if (data.m_moveMagnitude > moveMagnitude)
                    {
                        moveMagnitude = data.m_moveMagnitude;
                    }

                    if (data.m_rotateMagnitude > rotateMagnitude)
                    {
                        rotateMagnitude = data.m_rotateMagnitude;
                    }
                }

                Vector2 newPosition = Random.insideUnitCircle * moveMagnitude;
                // Assigning a Vector2 sets local z to 0, so any local depth offset on this
                // transform is overwritten.
                m_transform.localPosition = newPosition;

                float angle = Random.Range(-rotateMagnitude, rotateMagnitude);
                Quaternion newRotation = Quaternion.Euler(0.0f, 0.0f, angle);

                m_transform.localRotation = newRotation;
            }
            else
            {
                m_transform.localPosition = Vector3.zero;
                m_transform.localRotation = Quaternion.identity;
            }
        }

        #endregion // MonoBehaviour overrides

        #region Private methods

        private struct ShakeData
        {
            public float m_duration;
            public float m_moveMagnitude;
            public float m_rotateMagnitude;
            public float m_timeStarted;
        }

        #endregion // Private methods

        #region Fields

        private Transform m_transform = null;
        private List<ShakeData> m_data = new List<ShakeData>(k_defaultContainerSize);

        #endregion Fields
    }
}
