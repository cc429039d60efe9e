/*
 * Keeps a level clock in seconds that grows by the frame's delta time on each service update while
 * not paused. The clock starts paused at zero, so Resume must be called before time counts.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class LevelTimeService : Service
    {
        #region Variables
        //State
        private float m_currentTime = 0f;
        private bool m_paused = true;

        #endregion

        #region Services
        public override void ServiceUpdate()
        {
            if (!m_paused)
            {
                m_currentTime += Time.deltaTime;
            }
        }

        public void Resume()
        {
            m_paused = false;
        }

        public void Pause()
        {
            m_paused = true;
        }
        #endregion

        #region GetSet
        public float GetCurrentTime() { return m_currentTime; }
        #endregion

        #region Functions
        /// <summary>
        /// Adds seconds directly, even while the clock is paused; a negative amount moves the clock
        /// back.
        /// </summary>
        public void DebugAddTime(float amount)
        {
            m_currentTime += amount;
        }
        #endregion
    }
}
