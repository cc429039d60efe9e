// Stand-in for the MoreMountains Tools library (MoreMountains.Tools): the event manager, its listener base and the start/stop listening extensions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// The untyped base of every MMEventListener&lt;T&gt;, so listeners of all event types can be
    /// kept in one table.
    /// </summary>
    public interface MMEventListenerBase
    {
    }

    /// <summary>
    /// Delivers struct events to the listeners registered for their type. TriggerEvent calls every
    /// listener of that type at once, in the order they started listening. Engine.Reset() forgets
    /// every listener, as the world they belonged to is gone.
    /// </summary>
    public static class MMEventManager
    {
        private static readonly Dictionary<Type, List<MMEventListenerBase>> s_subscribersList =
            new Dictionary<Type, List<MMEventListenerBase>>();

        static MMEventManager()
        {
            Engine.ResetCompleted += Clear;
        }

        /// <summary>
        /// Registers a listener for events of type T. A listener already registered for T is not
        /// added twice.
        /// </summary>
        public static void AddListener<T>(MMEventListener<T> listener) where T : struct
        {
            if (listener == null)
            {
                return;
            }

            Type eventType = typeof(T);
            List<MMEventListenerBase> listeners;
            if (!s_subscribersList.TryGetValue(eventType, out listeners))
            {
                listeners = new List<MMEventListenerBase>();
                s_subscribersList.Add(eventType, listeners);
            }

            if (!listeners.Contains(listener))
            {
                listeners.Add(listener);
            }
        }

        /// <summary>
        /// Unregisters a listener for events of type T. Unknown listeners are ignored.
        /// </summary>
        public static void RemoveListener<T>(MMEventListener<T> listener) where T : struct
        {
            List<MMEventListenerBase> listeners;
            if (listener == null || !s_subscribersList.TryGetValue(typeof(T), out listeners))
            {
                return;
            }

            listeners.Remove(listener);
            if (listeners.Count == 0)
            {
                s_subscribersList.Remove(typeof(T));
            }
        }

        /// <summary>
        /// Calls OnMMEvent on every listener of T right away. The listeners are copied first, so a
        /// listener may start or stop listening while the event is delivered.
        /// </summary>
        public static void TriggerEvent<T>(T newEvent) where T : struct
        {
            List<MMEventListenerBase> listeners;
            if (!s_subscribersList.TryGetValue(typeof(T), out listeners))
            {
                return;
            }

            MMEventListenerBase[] snapshot = listeners.ToArray();
            foreach (MMEventListenerBase listener in snapshot)
            {
                // A listener removed by an earlier one during this delivery is skipped.
                if (!listeners.Contains(listener))
                {
                    continue;
                }
                ((MMEventListener<T>)listener).OnMMEvent(newEvent);
            }
        }

        /// <summary>
        /// Forgets every listener of every type.
        /// </summary>
        public static void Clear()
        {
            s_subscribersList.Clear();
        }
    }

    /// <summary>
    /// The `this.MMEventStartListening&lt;T&gt;()` and `this.MMEventStopListening&lt;T&gt;()` calls.
    /// </summary>
    public static class EventRegister
    {
        public static void MMEventStartListening<T>(this MMEventListener<T> caller) where T : struct
        {
            MMEventManager.AddListener<T>(caller);
        }

        public static void MMEventStopListening<T>(this MMEventListener<T> caller) where T : struct
        {
            MMEventManager.RemoveListener<T>(caller);
        }
    }
}
