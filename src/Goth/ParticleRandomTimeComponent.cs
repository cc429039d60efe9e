/*
 * Replays a particle system at random intervals. When the countdown runs out and the system is not
 * playing, the system restarts and a new wait is drawn. The system's main duration is added to
 * that wait, so the pause is counted from the end of this play. SetActive(false) freezes the
 * countdown and stops the system; SetActive(true) draws a fresh wait.
 */
using UnityEngine;
using CoreFramework;

namespace Goth
{
    public sealed class ParticleRandomTimeComponent : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem m_particleSystem = null;

        private float m_timer = 0.0f;

        [SerializeField]
        private RangeFloat m_timeRange = new RangeFloat(0.0f, 1.0f);

        private bool m_active = true;

        #region MonoBehaviour
 
        private void Awake()
        {
             RefreshTimer();
        }

        private void Update()
        {
            if (m_active == false)
                return;
 
            m_timer -= Time.deltaTime;
            // If the system is still playing, the timer keeps going below zero and fires on the
            // first frame after playback stops.
            if (m_timer <= 0.0f && m_particleSystem.isPlaying == false)
            {
                // Stop(true) also stops child systems before the restart.
                m_particleSystem.Stop(true);

                m_particleSystem.Play();

                RefreshTimer();
                // Example: a draw of 0.7 with a duration of 2 gives 2.7 seconds until the next
                // check can fire.
                m_timer += m_particleSystem.main.duration;
            }
        }

        #endregion

        /// <summary>
        /// Acts only when the state changes, so repeat calls neither redraw the timer nor stop the
        /// system again.
        /// </summary>
        public void SetActive(bool active)
        {
            if (active != m_active)
            {
                m_active = active;

                if (m_active == true)
                {
                    RefreshTimer();
                }
                // Deactivate
                else
                {
                    m_particleSystem.Stop(true);
                }
            }
        }

        private void RefreshTimer()
        {
            m_timer = m_timeRange.GetRandomValueInBounds();
        }
    }
}
