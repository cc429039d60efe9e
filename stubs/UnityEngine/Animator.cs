// Stand-in for the Unity engine (UnityEngine): Animator, with blank clips whose events fire once played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>How an Animator's clips advance: with the scaled or the unscaled frame time.</summary>
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    /// <summary>
    /// No state machine reads the parameters and the clips are blank art. What the prefab's clips
    /// do is kept in <c>m_ClipEvents</c>: for a trigger, the method its clip's animation event
    /// calls. Setting that trigger plays the clip for <see cref="k_clipLength"/> seconds (scaled
    /// time, or unscaled with <see cref="updateMode"/> UnscaledTime) while the Animator is active
    /// and enabled; then the method is called on every MonoBehaviour of the GameObject that has
    /// it, as the engine's animation event does. Name hashes are the engine's.
    /// </summary>
    public class Animator : Behaviour
    {
        /// <summary>One clip event: the trigger that plays the clip and the method its event calls.</summary>
        [Serializable]
        public class ClipEvent
        {
            public string trigger;
            public string function;
        }

        /// <summary>How long every clip plays, in seconds.</summary>
        public const float k_clipLength = 0.25f;

        private static readonly List<Animator> s_playing = new List<Animator>();

        [SerializeField] private List<ClipEvent> m_ClipEvents = new List<ClipEvent>();

        [NonSerialized] private readonly List<KeyValuePair<string, float>> m_pendingEvents = new List<KeyValuePair<string, float>>();

        static Animator()
        {
            Engine.ResetCompleted += s_playing.Clear;
        }

        public AnimatorUpdateMode updateMode { get; set; }

        /// <summary>The engine's name hash: the CRC-32 of the UTF-8 bytes of the name.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return unchecked((int)~crc);
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        /// <summary>Plays the clips the trigger starts (on an active, enabled Animator).</summary>
        public void SetTrigger(int id)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            foreach (ClipEvent clipEvent in m_ClipEvents)
            {
                if (clipEvent != null && StringToHash(clipEvent.trigger) == id && !string.IsNullOrEmpty(clipEvent.function))
                {
                    m_pendingEvents.Add(new KeyValuePair<string, float>(clipEvent.function, k_clipLength));
                    if (!s_playing.Contains(this))
                    {
                        s_playing.Add(this);
                    }
                }
            }
        }

        public void ResetTrigger(string name)
        {
        }

        public void SetBool(string name, bool value)
        {
        }

        public void SetInteger(int id, int value)
        {
        }

        /// <summary>Advances the playing clips by this frame's time and raises the events of those
        /// that have played. Engine.RunFrame calls it after Update and the coroutines.</summary>
        internal static void AdvanceAll()
        {
            foreach (Animator animator in s_playing.ToArray())
            {
                if (animator == null || animator.m_pendingEvents.Count == 0)
                {
                    s_playing.Remove(animator);
                }
                else if (animator.isActiveAndEnabled)
                {
                    animator.Advance(animator.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
                }
            }
        }

        private void Advance(float deltaTime)
        {
            var due = new List<string>();
            for (int i = 0; i < m_pendingEvents.Count; i++)
            {
                float remaining = m_pendingEvents[i].Value - deltaTime;
                if (remaining <= 0f)
                {
                    due.Add(m_pendingEvents[i].Key);
                    m_pendingEvents.RemoveAt(i--);
                }
                else
                {
                    m_pendingEvents[i] = new KeyValuePair<string, float>(m_pendingEvents[i].Key, remaining);
                }
            }
            foreach (string function in due)
            {
                foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
                {
                    if (behaviour != null)
                    {
                        Engine.InvokeMessage(behaviour, function);
                    }
                }
            }
        }
    }
}
