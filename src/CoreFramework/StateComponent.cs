/*
 * Unity component that keeps a state name on its GameObject and raises OnStateChangedEvent with
 * the object, the old state and the new state whenever SetState changes it.
 */
using UnityEngine;

namespace CoreFramework
{
    public class StateComponent : MonoBehaviour
    {
        public delegate void StateChangedDelegate(GameObject obj, string oldState, string newState);

        public event StateChangedDelegate OnStateChangedEvent;

        public static readonly string k_defaultState = string.Empty;

        [SerializeField]
        private string m_currentState           = k_defaultState;

        public string GetCurrentState()
        {
            return m_currentState;
        }

        public void SetState(string state)
        {
            // Setting the current value again raises no event.
            if (state != m_currentState)
            {
                string oldState = m_currentState;
                m_currentState = state;

                if (OnStateChangedEvent != null)
                {
                    OnStateChangedEvent.Invoke(gameObject, oldState, state);
                }
            }
        }
    }
}
