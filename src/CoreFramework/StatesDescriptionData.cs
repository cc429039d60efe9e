/*
 * Top-level state machine description: maps each state name in the JSON object to its parsed
 * StateData.
 */
using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
    public sealed class StatesDescriptionData : ISerializable
    {
        /// <summary>
        /// Null until Deserialize runs; each Deserialize call replaces it with a new dictionary.
        /// </summary>
        public Dictionary<string, StateData> m_states { get; private set; }

        public StatesDescriptionData()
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

            m_states = new Dictionary<string, StateData>();

            foreach (var state in jsonData)
            {
                string stateName = state.Key;
                StateData stateData = null;

                // A null JSON value is stored as a null entry, which the lookups in
                // FSMTransactionExtension check for.
                if (state.Value != null)
                {
                    stateData = new StateData();
                    stateData.Deserialize(JsonWrapper.AsDictionary(state.Value));
                }

                m_states.Add(stateName, stateData);
            }
        }

        #endregion
    }
}
