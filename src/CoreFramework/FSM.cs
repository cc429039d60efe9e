using System;
using System.Collections.Generic;

namespace CoreFramework
{
    /// <summary>
    /// A state machine driven by the transition table of descriptor T. Each state can be bound to
    /// a start, an update and an exit callback.
    ///
    /// ExecuteAction looks up the transition from the current state: when there is one, the old
    /// state's exit callback runs, the new state becomes current (and the old one previous, for
    /// WasInState), then the new state's start callback runs. An action with no transition from the
    /// current state is ignored. UpdateFSM runs the current state's update callback.
    /// </summary>
    public class FSM<T> where T : FSMDescriptor, new()
    {
        #region Types
        private sealed class StateBinding
        {
            public Action m_onStart;
            public Action m_onUpdate;
            public Action m_onExit;
        }
        #endregion

        #region Private
        private readonly T m_descriptor = new T();
        private readonly Dictionary<int, StateBinding> m_bindings = new Dictionary<int, StateBinding>();
        private int m_currentState = FSMDescriptor.k_undefinedState;
        private int m_previousState = FSMDescriptor.k_undefinedState;
        private Type m_stateType;
        #endregion

        #region Public
        /// <summary>
        /// Binds callbacks to a state; any of them may be null. Binding a state again replaces its
        /// callbacks.
        /// </summary>
        public void AddStateBinding<S>(S state, Action onStart = null, Action onUpdate = null, Action onExit = null) where S : struct
        {
            m_stateType = typeof(S);

            StateBinding binding = new StateBinding();
            binding.m_onStart = onStart;
            binding.m_onUpdate = onUpdate;
            binding.m_onExit = onExit;
            m_bindings[FSMDescriptor.ToInt(state)] = binding;
        }

        /// <summary>
        /// Enters the state, whatever the table says. A machine already running leaves its current
        /// state first.
        /// </summary>
        public void Start<S>(S state) where S : struct
        {
            m_stateType = typeof(S);
            ChangeState(FSMDescriptor.ToInt(state));
        }

        /// <summary>
        /// Leaves the current state (its exit callback runs) and makes the machine undefined.
        /// </summary>
        public void Stop()
        {
            if (m_currentState != FSMDescriptor.k_undefinedState)
            {
                ChangeState(FSMDescriptor.k_undefinedState);
            }
        }

        public void UpdateFSM()
        {
            StateBinding binding;
            if (m_currentState != FSMDescriptor.k_undefinedState
                && m_bindings.TryGetValue(m_currentState, out binding)
                && binding.m_onUpdate != null)
            {
                binding.m_onUpdate();
            }
        }

        /// <summary>
        /// Takes the transition listed for this action from the current state, if there is one.
        /// </summary>
        public void ExecuteAction<A>(A action) where A : struct
        {
            if (m_currentState == FSMDescriptor.k_undefinedState)
            {
                return;
            }

            int nextState = m_descriptor.GetTransition(FSMDescriptor.ToInt(action), m_currentState);
            if (nextState != FSMDescriptor.k_undefinedState)
            {
                ChangeState(nextState);
            }
        }

        public bool IsInState<S>(S state) where S : struct
        {
            return m_currentState != FSMDescriptor.k_undefinedState && m_currentState == FSMDescriptor.ToInt(state);
        }

        /// <summary>
        /// True when the state left by the last change was this one.
        /// </summary>
        public bool WasInState<S>(S state) where S : struct
        {
            return m_previousState != FSMDescriptor.k_undefinedState && m_previousState == FSMDescriptor.ToInt(state);
        }

        /// <summary>
        /// The current state as an int (compare with (int)State.X), or
        /// FSMDescriptor.k_undefinedState.
        /// </summary>
        public int GetCurrentState()
        {
            return m_currentState;
        }

        /// <summary>
        /// The name of the current state's enum member, or an empty string when undefined.
        /// </summary>
        public string GetCurrentStateName()
        {
            return GetStateName(m_currentState);
        }

        public string GetStateName(int state)
        {
            if (state == FSMDescriptor.k_undefinedState)
            {
                return string.Empty;
            }

            if (m_stateType != null && m_stateType.IsEnum)
            {
                return Enum.ToObject(m_stateType, state).ToString();
            }
            return state.ToString();
        }
        #endregion

        #region Protected
        /// <summary>
        /// Runs after a change of state and before the new state's start callback.
        /// </summary>
        protected virtual void OnStateChanged(int previousState, int currentState)
        { }
        #endregion

        #region Private Methods
        private void ChangeState(int nextState)
        {
            int leavingState = m_currentState;

            StateBinding binding;
            if (leavingState != FSMDescriptor.k_undefinedState
                && m_bindings.TryGetValue(leavingState, out binding)
                && binding.m_onExit != null)
            {
                binding.m_onExit();
            }

            m_previousState = leavingState;
            m_currentState = nextState;

            OnStateChanged(leavingState, nextState);

            if (nextState != FSMDescriptor.k_undefinedState
                && m_bindings.TryGetValue(nextState, out binding)
                && binding.m_onStart != null)
            {
                binding.m_onStart();
            }
        }
        #endregion
    }
}
