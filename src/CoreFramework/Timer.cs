using System;

namespace CoreFramework
{
    /// <summary>
    /// A countdown advanced by the caller's time steps. When it runs out it raises OnElapsed once
    /// and stops; Start runs it again from the full duration.
    /// </summary>
    public sealed class Timer
    {
        #region Private
        private float m_duration;
        private float m_timeLeft;
        private bool m_running;
        #endregion

        public event Action OnElapsed;

        public Timer(float duration)
        {
            m_duration = Math.Max(0f, duration);
            m_timeLeft = m_duration;
        }

        #region Public
        public float Duration
        {
            get { return m_duration; }
        }

        public float TimeLeft
        {
            get { return m_timeLeft; }
        }

        public bool IsRunning
        {
            get { return m_running; }
        }

        /// <summary>
        /// Starts (or restarts) the countdown from the full duration.
        /// </summary>
        public void Start()
        {
            m_timeLeft = m_duration;
            m_running = true;
        }

        /// <summary>
        /// Starts (or restarts) the countdown with a new duration.
        /// </summary>
        public void Start(float duration)
        {
            m_duration = Math.Max(0f, duration);
            Start();
        }

        public void Stop()
        {
            m_running = false;
        }

        /// <summary>
        /// Advances a running timer. True on the step in which it runs out.
        /// </summary>
        public bool Update(float deltaTime)
        {
            if (!m_running)
            {
                return false;
            }

            m_timeLeft -= deltaTime;
            if (m_timeLeft > 0f)
            {
                return false;
            }

            m_timeLeft = 0f;
            m_running = false;
            if (OnElapsed != null)
            {
                OnElapsed();
            }
            return true;
        }
        #endregion
    }
}
