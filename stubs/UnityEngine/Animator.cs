// Stand-in for the Unity engine (UnityEngine): Animator, a parameter store with no animation controller behind it.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>No animation runs: the animator keeps its parameters (bools, ints, floats and
    /// triggers, by name hash), the last state asked to Play, and its speed. A trigger stays set
    /// until ResetTrigger, since no state machine consumes it.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private readonly HashSet<int> m_triggers = new HashSet<int>();
        [System.NonSerialized]
        private readonly List<int> m_triggerHistory = new List<int>();

        public float speed { get; set; } = 1f;

        /// <summary>The name hash of the state last passed to Play, or 0.</summary>
        public int playedStateHash { get; private set; }

        /// <summary>Every trigger set, in order (name hashes); a test reads it.</summary>
        public IReadOnlyList<int> triggerHistory
        {
            get { return m_triggerHistory; }
        }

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

        public void SetTrigger(int id)
        {
            m_triggers.Add(id);
            m_triggerHistory.Add(id);
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            m_triggers.Remove(id);
        }

        /// <summary>True while the trigger is set (not reset).</summary>
        public bool IsTriggerSet(string name)
        {
            return m_triggers.Contains(StringToHash(name));
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            m_bools[id] = value;
        }

        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        public bool GetBool(int id)
        {
            bool value;
            return m_bools.TryGetValue(id, out value) && value;
        }

        public void SetInteger(string name, int value)
        {
            SetInteger(StringToHash(name), value);
        }

        public void SetInteger(int id, int value)
        {
            m_ints[id] = value;
        }

        public int GetInteger(string name)
        {
            return GetInteger(StringToHash(name));
        }

        public int GetInteger(int id)
        {
            int value;
            return m_ints.TryGetValue(id, out value) ? value : 0;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            m_floats[id] = value;
        }

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            float value;
            return m_floats.TryGetValue(id, out value) ? value : 0f;
        }

        public void Play(string stateName)
        {
            Play(StringToHash(stateName));
        }

        public void Play(int stateNameHash)
        {
            playedStateHash = stateNameHash;
        }
    }
}
