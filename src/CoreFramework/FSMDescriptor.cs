using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// The transition table of a state machine. Subclasses declare nested State and Action enums
    /// and, in their constructor, list which action leads from which state to which. An action
    /// with no entry for the current state leads nowhere.
    /// </summary>
    public abstract class FSMDescriptor
    {
        /// <summary>
        /// The state of a machine that has not been started, or has been stopped.
        /// </summary>
        public const int k_undefinedState = -1;

        #region Private
        private readonly Dictionary<long, int> m_transitions = new Dictionary<long, int>();
        #endregion

        #region Public
        /// <summary>
        /// The state reached from fromState by the action, or k_undefinedState when there is no
        /// such transition.
        /// </summary>
        public int GetTransition(int action, int fromState)
        {
            int toState;
            if (m_transitions.TryGetValue(GetKey(action, fromState), out toState))
            {
                return toState;
            }
            return k_undefinedState;
        }
        #endregion

        #region Protected
        /// <summary>
        /// Adds: action taken in fromState leads to toState. A second entry for the same action
        /// and state is logged and ignored.
        /// </summary>
        protected void AddTransitionInfo<A, S>(A action, S fromState, S toState) where A : struct where S : struct
        {
            long key = GetKey(ToInt(action), ToInt(fromState));
            if (m_transitions.ContainsKey(key))
            {
                Debug.LogErrorFormat("{0}: transition for action '{1}' from state '{2}' is already defined", GetType().Name, action, fromState);
                return;
            }

            m_transitions.Add(key, ToInt(toState));
        }
        #endregion

        #region Internal
        /// <summary>
        /// The integer value of an enum member (or of an integer).
        /// </summary>
        internal static int ToInt(object value)
        {
            return Convert.ToInt32(value);
        }

        private static long GetKey(int action, int fromState)
        {
            return ((long)action << 32) | (uint)fromState;
        }
        #endregion
    }
}
