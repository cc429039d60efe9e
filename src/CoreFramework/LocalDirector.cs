using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// The director of one scene. It owns the scene's own services and factories; the global ones
    /// stay reachable through GlobalDirector.
    ///
    /// Initialise starts its lifecycle: OnRegisteringLocalServices, then the AddServices state
    /// (which completes the registered factories and services), and so on to Initialised. The
    /// scene service calls Initialise on every LocalDirector it finds after a load; a director that
    /// nobody initialises (the first scene, or a load that does not call it) initialises itself on
    /// the first frame in which the global director is ready. Initialise runs only once.
    /// </summary>
    public abstract class LocalDirector : Director
    {
        #region Private
        private bool m_initialised;
        private readonly List<Action> m_updateCallbacks = new List<Action>();
        private readonly List<Action> m_updateCallbacksToRun = new List<Action>();
        private readonly List<Action> m_disposeCallbacks = new List<Action>();
        #endregion

        #region Public
        public void Initialise()
        {
            if (m_initialised)
            {
                return;
            }
            m_initialised = true;

            OnRegisteringLocalServices();
            StartLifecycle();
        }

        /// <summary>
        /// A service registered by this director; if it has none of that type, the global one.
        /// Logs an error and returns null when neither has it.
        /// </summary>
        public T GetService<T>() where T : Service
        {
            T service = m_serviceProvider.GetService<T>();
            if (service == null)
            {
                service = GlobalDirector.Service<T>();
            }
            return service;
        }

        /// <summary>
        /// A factory registered by this director; if it has none of that type, the global one.
        /// Logs an error and returns null when neither has it.
        /// </summary>
        public T GetFactory<T>() where T : Factory
        {
            T factory = m_factoryProvider.GetFactory<T>();
            if (factory == null)
            {
                factory = GlobalDirector.Factory<T>();
            }
            return factory;
        }

        /// <summary>
        /// Adds a callback run every frame by this director, after its services update, until it is
        /// removed or the director is disposed. For plain objects owned by the scene (entities).
        /// </summary>
        public void AddUpdateCallback(Action updateCallback)
        {
            if (updateCallback != null && !m_updateCallbacks.Contains(updateCallback))
            {
                m_updateCallbacks.Add(updateCallback);
            }
        }

        public void RemoveUpdateCallback(Action updateCallback)
        {
            m_updateCallbacks.Remove(updateCallback);
        }

        /// <summary>
        /// Adds a callback run once when this director is destroyed, before it disposes itself and
        /// its services. For plain objects owned by the scene (entities) to release themselves.
        /// </summary>
        public void AddDisposeCallback(Action disposeCallback)
        {
            if (disposeCallback != null && !m_disposeCallbacks.Contains(disposeCallback))
            {
                m_disposeCallbacks.Add(disposeCallback);
            }
        }

        public void RemoveDisposeCallback(Action disposeCallback)
        {
            m_disposeCallbacks.Remove(disposeCallback);
        }
        #endregion

        #region Virtual Hooks
        /// <summary>
        /// Register the scene's own services and factories here.
        /// </summary>
        protected virtual void OnRegisteringLocalServices()
        { }
        #endregion

        #region Unity Messages
        protected override void Update()
        {
            if (!m_initialised)
            {
                if (GlobalDirector.IsGlobalDirectorReady())
                {
                    Initialise();
                }
                return;
            }

            UpdateDirector();

            if (!IsDirectorDisposed() && m_updateCallbacks.Count > 0)
            {
                // Run from a copy, so callbacks can add or remove callbacks.
                m_updateCallbacksToRun.Clear();
                m_updateCallbacksToRun.AddRange(m_updateCallbacks);
                foreach (Action updateCallback in m_updateCallbacksToRun)
                {
                    if (m_updateCallbacks.Contains(updateCallback))
                    {
                        updateCallback();
                    }
                }
            }
        }

        protected override void OnDestroy()
        {
            // Taken and cleared first, so each runs once even if it removes itself.
            List<Action> disposeCallbacks = new List<Action>(m_disposeCallbacks);
            m_disposeCallbacks.Clear();
            foreach (Action disposeCallback in disposeCallbacks)
            {
                disposeCallback();
            }

            DisposeDirector();
            m_updateCallbacks.Clear();
        }
        #endregion
    }
}
