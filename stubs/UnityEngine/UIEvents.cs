// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent and the UnityAction delegates; listeners are kept and invoked for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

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
        /// <summary>A listener the prefab joins to the event (the engine's persistent call): the
        /// public method of the target with that name, given the argument when one is written
        /// (a number, bool, string or enum, written as text).</summary>
        [Serializable]
        public class PersistentCall
        {
            public UnityEngine.Object m_Target;
            public string m_MethodName;
            public string m_Argument;
        }

        /// <summary>The prefab's listeners, called before those added at run time; a copy made by
        /// Instantiate points at the copy's own objects.</summary>
        [UnityEngine.SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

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

        /// <summary>Calls the prefab's listeners whose targets are alive.</summary>
        protected void InvokePersistentCalls()
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call == null || call.m_Target == null || string.IsNullOrEmpty(call.m_MethodName))
                {
                    continue;
                }
                int parameterCount = string.IsNullOrEmpty(call.m_Argument) ? 0 : 1;
                MethodInfo method = Array.Find(call.m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public), candidate => candidate.Name == call.m_MethodName && candidate.GetParameters().Length == parameterCount);
                if (method == null)
                {
                    UnityEngine.Debug.LogErrorFormat("No public method {0}({1}) on {2} for a persistent call.", call.m_MethodName, parameterCount == 0 ? "" : call.m_Argument, call.m_Target.GetType().FullName);
                    continue;
                }
                object[] arguments = null;
                if (parameterCount == 1)
                {
                    Type parameterType = method.GetParameters()[0].ParameterType;
                    arguments = new object[] { parameterType.IsEnum ? Enum.Parse(parameterType, call.m_Argument) : Convert.ChangeType(call.m_Argument, parameterType, CultureInfo.InvariantCulture) };
                }
                try
                {
                    method.Invoke(call.m_Target, arguments);
                }
                catch (TargetInvocationException exception)
                {
                    ExceptionDispatchInfo.Capture(exception.InnerException ?? exception).Throw();
                }
            }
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
            InvokePersistentCalls();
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
