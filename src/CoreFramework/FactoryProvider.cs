using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// A director's factories, each stored under its own type and kept in registration order.
    /// </summary>
    public sealed class FactoryProvider
    {
        #region Private
        private readonly Dictionary<Type, Factory> m_factoriesByType = new Dictionary<Type, Factory>();
        private readonly List<Factory> m_factories = new List<Factory>();
        private readonly HashSet<Factory> m_completedFactories = new HashSet<Factory>();
        private Director m_ownerDirector;
        #endregion

        #region Public
        /// <summary>
        /// Creates a T and registers it. Registering a second T logs an error and returns the first.
        /// If the director is already initialising, the new factory is completed at once.
        /// </summary>
        public T RegisterFactory<T>() where T : Factory, new()
        {
            Factory existing;
            if (m_factoriesByType.TryGetValue(typeof(T), out existing))
            {
                Debug.LogErrorFormat("FactoryProvider: factory '{0}' is already registered", typeof(T).Name);
                return existing as T;
            }

            T factory = new T();
            m_factoriesByType.Add(typeof(T), factory);
            m_factories.Add(factory);

            if (m_ownerDirector != null)
            {
                CompleteFactory(factory);
            }

            return factory;
        }

        /// <summary>
        /// The factory registered as T, or null when there is none.
        /// </summary>
        public T GetFactory<T>() where T : Factory
        {
            Factory factory;
            m_factoriesByType.TryGetValue(typeof(T), out factory);
            return factory as T;
        }

        /// <summary>
        /// Calls CompleteInitialisation on every factory, in registration order.
        /// </summary>
        public void CompleteInitialisation(Director director)
        {
            m_ownerDirector = director;

            for (int i = 0; i < m_factories.Count; ++i)
            {
                CompleteFactory(m_factories[i]);
            }
        }
        #endregion

        #region Private Methods
        private void CompleteFactory(Factory factory)
        {
            if (m_completedFactories.Add(factory))
            {
                // One failing factory is logged and does not stop the others.
                try
                {
                    factory.CompleteInitialisation(m_ownerDirector);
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
