/*
 * Describes one state as loaded from JSON: whether it is an entrance state, whether it is a
 * destruction state, and its outgoing transitions keyed by target state name. Serialize returns
 * null, so this description is only read, never written.
 */
using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
    public sealed class StateData : ISerializable
    {
        public bool m_isEntranceState           { get; private set; }
        public bool m_isDestructionState        { get; private set; }

        public Dictionary<string, TransitionData> m_transitions = new Dictionary<string, TransitionData>();

        private const string k_keyEntranceState = "EntranceState";
        private const string k_keyDestructionState = "DestructionState";
        private const string k_keyTransitions = "Transitions";

        public StateData()
        {
        }

        #region Serialisation
        public object Serialize()
        {
            return null;
        }

        public void Deserialize(object data)
        {
            Dictionary<string, object> jsonData = JsonWrapper.AsDictionary(data);

            // Is entrance state
            m_isEntranceState = false;
            // Both flags default to false when their keys are absent.
            if (jsonData.ContainsKey(k_keyEntranceState))
            {
                m_isEntranceState = JsonWrapper.AsBool(JsonWrapper.GetValue(jsonData, k_keyEntranceState));
            }

            // Is destruction state
            m_isDestructionState = false;
            if (jsonData.ContainsKey(k_keyDestructionState))
            {
                m_isDestructionState = JsonWrapper.AsBool(JsonWrapper.GetValue(jsonData, k_keyDestructionState));
            }

            // Transitions
            if (jsonData.ContainsKey(k_keyTransitions))
            {
                Dictionary<string, object> transitions = JsonWrapper.AsDictionary(JsonWrapper.GetValue(jsonData, k_keyTransitions));

                // m_transitions is not cleared first, so deserializing the same instance twice
                // makes Add throw on the names already present.
                foreach (var transition in transitions)
                {
                    string stateName = transition.Key;

                    TransitionData transitionData = new TransitionData();
                    // A transition given as null still gets a default-constructed TransitionData,
                    // so lookups find it with whatever that constructor sets.
                    if (transition.Value != null)
                    {
                        transitionData.Deserialize(transition.Value);
                    }

                    m_transitions.Add(stateName, transitionData);
                }
            }
        }

        #endregion
    }
}
