// Stand-in for the MoreMountains Tools library (MoreMountains.Tools): the state machine and its state-change event.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// Raised through MMEventManager when a state machine with TriggerEvents on changes state.
    /// </summary>
    public struct MMStateChangeEvent<T> where T : struct, IComparable, IConvertible, IFormattable
    {
        /// the object the state machine belongs to
        public GameObject Target;
        public T NewState;

        public MMStateChangeEvent(MMStateMachine<T> stateMachine)
        {
            Target = stateMachine.Target;
            NewState = stateMachine.CurrentState;
        }
    }

    /// <summary>
    /// Holds the current state of an enum. ChangeState to a different state raises
    /// MMStateChangeEvent&lt;T&gt; at once when TriggerEvents is on; changing to the current state
    /// does nothing.
    /// </summary>
    public class MMStateMachine<T> : MMIStateMachine where T : struct, IComparable, IConvertible, IFormattable
    {
        /// whether state changes raise MMStateChangeEvent<T>
        public bool TriggerEvents { get; set; }
        /// the object the state machine belongs to, sent as the event's Target
        public GameObject Target;
        public T CurrentState { get; protected set; }

        public MMStateMachine(GameObject target, bool triggerEvents)
        {
            Target = target;
            TriggerEvents = triggerEvents;
        }

        public virtual void ChangeState(T newState)
        {
            if (EqualityComparer<T>.Default.Equals(newState, CurrentState))
            {
                return;
            }

            CurrentState = newState;

            if (TriggerEvents)
            {
                MMEventManager.TriggerEvent(new MMStateChangeEvent<T>(this));
            }
        }
    }
}
