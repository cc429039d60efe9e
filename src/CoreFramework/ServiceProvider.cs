using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// A director's services, each stored under the type it was registered as and kept in
    /// registration order. A service is findable from the moment it is registered, so services
    /// registered later can look it up in their constructors.
    /// </summary>
    public sealed class ServiceProvider
    {
        #region Private
        private readonly Dictionary<Type, Service> m_servicesByType = new Dictionary<Type, Service>();
        private readonly List<Service> m_services = new List<Service>();
        private readonly HashSet<Service> m_completedServices = new HashSet<Service>();
        private readonly HashSet<Service> m_readyServices = new HashSet<Service>();
        private Director m_ownerDirector;
        #endregion

        #region Registration
        /// <summary>
        /// Creates a T and registers it as T.
        /// </summary>
        public T RegisterService<T>() where T : Service, new()
        {
            return RegisterService<T>(typeof(T));
        }

        /// <summary>
        /// Creates a T and registers it as registerAs (a base of T), so GetService of registerAs
        /// finds it. Registering a second service as the same type logs an error and keeps the
        /// first. If the director is already initialising, the new service is completed at once.
        /// </summary>
        public T RegisterService<T>(Type registerAs) where T : Service, new()
        {
            if (registerAs == null)
            {
                registerAs = typeof(T);
            }

            if (!registerAs.IsAssignableFrom(typeof(T)))
            {
                Debug.LogErrorFormat("ServiceProvider: '{0}' cannot be registered as '{1}'", typeof(T).Name, registerAs.Name);
                return null;
            }

            Service existing;
            if (m_servicesByType.TryGetValue(registerAs, out existing))
            {
                Debug.LogErrorFormat("ServiceProvider: a service is already registered as '{0}'", registerAs.Name);
                return existing as T;
            }

            T service = new T();
            m_servicesByType.Add(registerAs, service);
            m_services.Add(service);

            if (m_ownerDirector != null)
            {
                CompleteService(service);
            }

            return service;
        }
        #endregion

        #region Lookup
        /// <summary>
        /// The service registered as T; failing that, the first registered service that is a T.
        /// Null when there is none.
        /// </summary>
        public T GetService<T>() where T : Service
        {
            Service service;
            if (m_servicesByType.TryGetValue(typeof(T), out service))
            {
                return service as T;
            }

            foreach (Service candidate in m_services)
            {
                T typed = candidate as T;
                if (typed != null)
                {
                    return typed;
                }
            }

            return null;
        }

        /// <summary>
        /// True once every service has reported ready. A service that reported ready is not asked
        /// again.
        /// </summary>
        public bool AllServicesReady()
        {
            bool allReady = true;
            foreach (Service service in m_services)
            {
                if (m_readyServices.Contains(service))
                {
                    continue;
                }

                if (service.IsServiceReady())
                {
                    m_readyServices.Add(service);
                }
                else
                {
                    allReady = false;
                }
            }
            return allReady;
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Calls CompleteInitialisation on every service, in registration order. Services
        /// registered after this are completed as they are registered.
        /// </summary>
        public void CompleteInitialisation(Director director)
        {
            m_ownerDirector = director;

            // By index: a service may register another while completing.
            for (int i = 0; i < m_services.Count; ++i)
            {
                CompleteService(m_services[i]);
            }
        }

        public void StartInitialisedState()
        {
            foreach (Service service in m_services.ToArray())
            {
                service.StartInitialisedState();
            }
        }

        public void UpdateServices()
        {
            for (int i = 0; i < m_services.Count; ++i)
            {
                if (m_completedServices.Contains(m_services[i]))
                {
                    try
                    {
                        m_services[i].ServiceUpdate();
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }
        }

        public void ApplicationPause()
        {
            foreach (Service service in m_services.ToArray())
            {
                service.OnApplicationPause();
            }
        }

        public void ApplicationResume()
        {
            foreach (Service service in m_services.ToArray())
            {
                service.OnApplicationResume();
            }
        }

        public void ApplicationQuit()
        {
            foreach (Service service in m_services.ToArray())
            {
                service.OnApplicationQuit();
            }
        }

        /// <summary>
        /// Calls OnUnregister on every service, last registered first, and empties the registry.
        /// </summary>
        public void UnregisterServices()
        {
            for (int i = m_services.Count - 1; i >= 0; --i)
            {
                try
                {
                    m_services[i].OnUnregister();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }

            m_services.Clear();
            m_servicesByType.Clear();
            m_completedServices.Clear();
            m_readyServices.Clear();
            m_ownerDirector = null;
        }

        private void CompleteService(Service service)
        {
            if (m_completedServices.Add(service))
            {
                // One failing service is logged and does not stop the others.
                try
                {
                    service.CompleteInitialisation(m_ownerDirector);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
        #endregion
    }
}
