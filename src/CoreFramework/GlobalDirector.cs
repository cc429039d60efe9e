using System.Collections;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// The persistent director that owns the game-wide services and factories. Only one exists: it
    /// survives scene loads, and a second one found later destroys itself.
    ///
    /// Its lifecycle starts in Awake, so services can be looked up through the static accessors
    /// while they are being registered (services registered earlier are already found).
    /// </summary>
    public abstract class GlobalDirector : Director
    {
        #region Private Static
        private static GlobalDirector s_instance;
        #endregion

        #region Public Static
        /// <summary>
        /// The service registered as T (RegisterService&lt;X&gt;(typeof(T)) or RegisterService&lt;T&gt;()).
        /// Logs an error and returns null when there is none.
        /// </summary>
        public static T Service<T>() where T : Service
        {
            if (s_instance == null)
            {
                Debug.LogErrorFormat("GlobalDirector: no global director to get service '{0}' from", typeof(T).Name);
                return null;
            }

            T service = s_instance.m_serviceProvider.GetService<T>();
            if (service == null)
            {
                Debug.LogErrorFormat("GlobalDirector: service '{0}' is not registered", typeof(T).Name);
            }
            return service;
        }

        /// <summary>
        /// The factory registered as T. Logs an error and returns null when there is none.
        /// </summary>
        public static T Factory<T>() where T : Factory
        {
            if (s_instance == null)
            {
                Debug.LogErrorFormat("GlobalDirector: no global director to get factory '{0}' from", typeof(T).Name);
                return null;
            }

            T factory = s_instance.m_factoryProvider.GetFactory<T>();
            if (factory == null)
            {
                Debug.LogErrorFormat("GlobalDirector: factory '{0}' is not registered", typeof(T).Name);
            }
            return factory;
        }

        /// <summary>
        /// Runs a coroutine on the global director, for code that is not a MonoBehaviour. The
        /// result can be yielded to wait for the coroutine.
        /// </summary>
        public static Coroutine ExecuteCoroutine(IEnumerator routine)
        {
            if (IsDisposed())
            {
                Debug.LogError("GlobalDirector: no global director to run a coroutine on");
                return null;
            }

            return s_instance.StartCoroutine(routine);
        }

        /// <summary>
        /// True when there is no live global director: never created, or being torn down.
        /// </summary>
        public static bool IsDisposed()
        {
            return s_instance == null || s_instance.IsDirectorDisposed();
        }

        public static bool IsGlobalDirectorReady()
        {
            return !IsDisposed() && s_instance.IsReady();
        }
        #endregion

        #region Unity Messages
        protected virtual void Awake()
        {
            if (s_instance != null && s_instance != this && !s_instance.IsDirectorDisposed())
            {
                Debug.LogWarning("GlobalDirector: a global director already exists; destroying the new one");
                Destroy(gameObject);
                return;
            }

            s_instance = this;
            DontDestroyOnLoad(gameObject);

            StartLifecycle();
        }

        protected override void OnDestroy()
        {
            if (s_instance != this)
            {
                return;
            }

            DisposeDirector();
            s_instance = null;
        }
        #endregion
    }
}
