// Stand-in for the Unity engine (UnityEngine): ParticleSystem; no particles are drawn, the play state is kept against Time.time.
using System;

namespace UnityEngine
{
    /// <summary>Plays, pauses and stops like the engine's particle system, without particles.
    /// Its own clock runs on Time.time unless paused; a system that
    /// does not loop stops emitting after main.duration, and stays alive while emitted particles
    /// last (a fixed lifetime of main.startLifetime seconds). The calls act on the child systems
    /// too unless withChildren is false.</summary>
    public class ParticleSystem : Component
    {
        [NonSerialized]
        private bool m_isEmitting;
        [NonSerialized]
        private bool m_isPaused;
        [NonSerialized]
        private float m_systemTime;
        [NonSerialized]
        private float m_lastSyncTime;
        [NonSerialized]
        private float m_particlesEndTime = float.NegativeInfinity;
        [NonSerialized]
        private int m_particleCount;

        internal float m_duration = 5f;
        internal bool m_loop = true;
        internal float m_startLifetime = 5f;
        internal MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
        internal Vector3 m_shapeScale = Vector3.one;

        #region Modules

        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system)
            {
                m_system = system;
            }

            public float duration
            {
                get { return m_system.m_duration; }
                set { m_system.m_duration = value; }
            }

            public bool loop
            {
                get { return m_system.m_loop; }
                set { m_system.m_loop = value; }
            }

            /// <summary>How long each particle lives (seconds).</summary>
            public float startLifetime
            {
                get { return m_system.m_startLifetime; }
                set { m_system.m_startLifetime = value; }
            }

            public MinMaxGradient startColor
            {
                get { return m_system.m_startColor; }
                set { m_system.m_startColor = value; }
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_system;

            internal ShapeModule(ParticleSystem system)
            {
                m_system = system;
            }

            public Vector3 scale
            {
                get { return m_system.m_shapeScale; }
                set { m_system.m_shapeScale = value; }
            }
        }

        /// <summary>One colour, or a random pick between two.</summary>
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin;
            public Color colorMax;

            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                colorMin = color;
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        #endregion

        #region State

        /// <summary>Emitting and not paused.</summary>
        public bool isPlaying
        {
            get
            {
                Sync();
                return m_isEmitting && !m_isPaused;
            }
        }

        #endregion

        #region Control

        public void Play()
        {
            ForEach(true, ps => ps.PlaySelf());
        }

        public void Stop()
        {
            Stop(true);
        }

        /// <summary>Stops emitting; the particles already out live on.</summary>
        public void Stop(bool withChildren)
        {
            ForEach(withChildren, ps => ps.StopSelf());
        }

        public void Clear()
        {
            ForEach(true, ps => ps.ClearSelf());
        }

        public bool IsAlive()
        {
            bool alive = false;
            ForEach(true, ps => alive |= ps.IsAliveSelf());
            return alive;
        }

        /// <summary>Emits count particles at once; they live main.startLifetime seconds.</summary>
        public void Emit(int count)
        {
            if (count <= 0)
            {
                return;
            }
            Sync();
            if (!HasParticles())
            {
                m_particleCount = 0;
            }
            m_particleCount += count;
            m_particlesEndTime = Math.Max(m_particlesEndTime, m_systemTime + m_startLifetime);
        }

        /// <summary>Fast-forwards the clock by t seconds and leaves the system paused, as the engine does.</summary>
        public void Simulate(float t)
        {
            ForEach(true, ps => ps.SimulateSelf(t));
        }

        #endregion

        #region Implementation

        private void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            action(this);
            if (!withChildren)
            {
                return;
            }
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (child != null && !ReferenceEquals(child, this))
                {
                    action(child);
                }
            }
        }

        private static float Now()
        {
            return Time.time;
        }

        /// <summary>Brings the system's clock up to now (it runs unless paused, so emitted
        /// particles age) and ends emission that ran its course.</summary>
        private void Sync()
        {
            float now = Now();
            float elapsed = Math.Max(0f, now - m_lastSyncTime);
            m_lastSyncTime = now;
            if (m_isPaused)
            {
                return;
            }
            if (m_isEmitting)
            {
                AdvanceEmitting(elapsed);
            }
            else
            {
                m_systemTime += elapsed;
            }
        }

        /// <summary>Moves the clock while emitting: particles keep coming for as long as it
        /// emits, and a system that does not loop stops emitting at the end of its duration.</summary>
        private void AdvanceEmitting(float elapsed)
        {
            float end = m_systemTime + elapsed;
            m_particleCount = Math.Max(m_particleCount, 1);
            if (!m_loop && end >= m_duration)
            {
                m_systemTime = end;
                m_isEmitting = false;
                m_particlesEndTime = Math.Max(m_particlesEndTime, m_duration + m_startLifetime);
                return;
            }
            m_systemTime = end;
            m_particlesEndTime = Math.Max(m_particlesEndTime, m_systemTime + m_startLifetime);
        }

        private bool HasParticles()
        {
            return m_particleCount > 0 && m_systemTime < m_particlesEndTime;
        }

        private void PlaySelf()
        {
            Sync();
            if (m_isPaused)
            {
                m_isPaused = false;
                return;
            }
            if (m_isEmitting)
            {
                return;
            }
            if (!HasParticles())
            {
                m_systemTime = 0f;
                m_particlesEndTime = float.NegativeInfinity;
                m_particleCount = 0;
            }
            else
            {
                // Particles still alive from the last run keep their remaining lifetime.
                m_particlesEndTime -= m_systemTime;
                m_systemTime = 0f;
            }
            m_isEmitting = true;
            m_particleCount = Math.Max(m_particleCount, 1);
            m_particlesEndTime = Math.Max(m_particlesEndTime, m_startLifetime);
        }

        private void StopSelf()
        {
            Sync();
            m_isEmitting = false;
            m_isPaused = false;
        }

        private void ClearSelf()
        {
            Sync();
            m_particleCount = 0;
            m_particlesEndTime = float.NegativeInfinity;
        }

        private bool IsAliveSelf()
        {
            Sync();
            return m_isEmitting || HasParticles();
        }

        /// <summary>Restarts and runs the clock t seconds.</summary>
        private void SimulateSelf(float t)
        {
            Sync();
            m_systemTime = 0f;
            m_particleCount = 0;
            m_particlesEndTime = float.NegativeInfinity;
            m_isEmitting = true;
            AdvanceEmitting(Math.Max(0f, t));
            m_isPaused = m_isEmitting || HasParticles();
        }

        #endregion
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        TwoColors = 2
    }
}
