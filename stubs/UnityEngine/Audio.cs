// Stand-in for the Unity engine (UnityEngine): AudioSource; nothing is heard, what plays is recorded and timed with Time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Plays nothing aloud. It records each clip it starts (the shared log
    /// AudioSource.playLog) and keeps the playback position on Time.unscaledTime, scaled by
    /// pitch, as audio is not slowed by Time.timeScale. The clips are blank (no length), so one
    /// that does not loop stops at once. Deactivating the object or disabling the source stops
    /// it, as in the engine.</summary>
    public class AudioSource : Behaviour
    {
        private static readonly List<AudioClip> s_playLog = new List<AudioClip>();

        private AudioClip m_clip;
        [NonSerialized]
        private bool m_isPlaying;
        [NonSerialized]
        private float m_position;
        [NonSerialized]
        private float m_lastSyncTime;
        private float m_pitch = 1f;

        static AudioSource()
        {
            Engine.ResetCompleted += ClearPlayLog;
        }

        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }

        /// <summary>Every clip started by any source, oldest first; Engine.Reset clears it.</summary>
        public static IReadOnlyList<AudioClip> playLog
        {
            get { return s_playLog; }
        }

        private static void ClearPlayLog()
        {
            s_playLog.Clear();
        }

        public AudioClip clip
        {
            get { return m_clip; }
            set
            {
                if (!ReferenceEquals(value, m_clip))
                {
                    Sync();
                    m_isPlaying = false;
                    m_position = 0f;
                }
                m_clip = value;
            }
        }

        public float pitch
        {
            get { return m_pitch; }
            set
            {
                Sync();
                m_pitch = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                Sync();
                return m_isPlaying;
            }
        }

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get
            {
                Sync();
                return m_position;
            }
            set
            {
                Sync();
                m_position = Math.Max(0f, value);
            }
        }

        /// <summary>Playback position in samples of the clip.</summary>
        public int timeSamples
        {
            get { return (int)Math.Round(time * Frequency()); }
            set { time = Frequency() > 0f ? value / Frequency() : 0f; }
        }

        public void Play()
        {
            Sync();
            if (m_clip == null)
            {
                return;
            }
            m_isPlaying = true;
            m_position = 0f;
            s_playLog.Add(m_clip);
        }

        public void Stop()
        {
            Sync();
            m_isPlaying = false;
            m_position = 0f;
        }

        private float Frequency()
        {
            return m_clip != null ? m_clip.frequency : 0f;
        }

        /// <summary>Moves the playback position up to now; ends a clip that ran out.</summary>
        private void Sync()
        {
            float now = Time.unscaledTime;
            float elapsed = Math.Max(0f, now - m_lastSyncTime);
            m_lastSyncTime = now;
            if (!m_isPlaying)
            {
                return;
            }
            if (!isActiveAndEnabled || m_clip == null)
            {
                m_isPlaying = false;
                m_position = 0f;
                return;
            }
            m_position += elapsed * Math.Abs(m_pitch);
            if (!loop)
            {
                m_isPlaying = false;
                m_position = 0f;
            }
        }
    }
}
