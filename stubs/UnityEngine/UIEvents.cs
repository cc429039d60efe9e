// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent and the UnityAction delegates; listeners are kept and invoked for real.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// The listener list shared by every UnityEvent. Listeners are called in the order they were
    /// added; the list is copied before an invoke, so a listener may add or remove listeners.
    /// A listener whose target is a destroyed engine object is skipped, as in the engine.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>Listeners added at run time; a copy made by Instantiate starts without them.</summary>
        [NonSerialized]
        private readonly List<Delegate> m_listeners = new List<Delegate>();

        protected void AddDelegate(Delegate listener)
        {
            if (listener != null)
            {
                m_listeners.Add(listener);
            }
        }

        protected void RemoveDelegate(Delegate listener)
        {
            m_listeners.RemoveAll(existing => existing.Equals(listener));
        }

        /// <summary>The listeners to call now: a copy, without those on destroyed objects.</summary>
        protected List<Delegate> GetCallsToInvoke()
        {
            List<Delegate> calls = new List<Delegate>(m_listeners.Count);
            foreach (Delegate listener in m_listeners)
            {
                UnityEngine.Object target = listener.Target as UnityEngine.Object;
                if (listener.Target is UnityEngine.Object && target == null)
                {
                    continue;
                }
                calls.Add(listener);
            }
            return calls;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in GetCallsToInvoke())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in GetCallsToInvoke())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
