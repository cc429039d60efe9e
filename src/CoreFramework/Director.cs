using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// Base of the global and local directors. A director owns a registry of services and one of
    /// factories, and runs them through its lifecycle state machine:
    /// AddServices -> (optional) CustomInitialisation -> Initialised.
    ///
    /// Entering AddServices calls OnStartAddServicesState, where the director registers what it
    /// needs, and then CompleteInitialisation on every factory and every service it registered.
    /// While in AddServices, UpdateAddServicesState runs each frame; by default it fires Ready once
    /// every service reports ready. Subclasses that need more set-up fire StartCustomInitialisation
    /// instead, and fire Ready from UpdateCustomInitialisationState when they are done.
    ///
    /// Entering Initialised calls OnStartInitialisedState, then StartInitialisedState on every
    /// service, then the director's own StartInitialisedState. Services get ServiceUpdate every
    /// frame, and application pause, resume and quit are forwarded to them. Destroying the director
    /// calls OnDirectorDispose and then OnUnregister on its services.
    /// </summary>
    public abstract class Director : MonoBehaviour
    {
        #region Protected
        protected ServiceProvider   m_serviceProvider = new ServiceProvider();
        protected FactoryProvider   m_factoryProvider = new FactoryProvider();
        protected FSM<DirectorFSM>  m_fsm;
        #endregion

        #region Private
        private bool m_lifecycleStarted;
        private bool m_disposed;
        #endregion

        #region Public
        /// <summary>
        /// True once the director has reached its Initialised state.
        /// </summary>
        public bool IsReady()
        {
            return m_fsm != null && m_fsm.IsInState(DirectorFSM.State.Initialised);
        }
        #endregion

        #region Virtual Hooks
        /// <summary>
        /// Register services, loaders and factories here. They are completed right after it
        /// returns.
        /// </summary>
        protected virtual void OnStartAddServicesState()
        { }

        /// <summary>
        /// Runs each frame while adding services. By default the director becomes ready as soon as
        /// every service reports ready.
        /// </summary>
        protected virtual void UpdateAddServicesState()
        {
            if (m_serviceProvider.AllServicesReady())
            {
                m_fsm.ExecuteAction(DirectorFSM.Action.Ready);
            }
        }

        protected virtual void StartCustomInitialisationState()
        { }

        /// <summary>
        /// Runs each frame during custom initialisation. By default there is nothing to wait for,
        /// so the director becomes ready at once.
        /// </summary>
        protected virtual void UpdateCustomInitialisationState()
        {
            m_fsm.ExecuteAction(DirectorFSM.Action.Ready);
        }

        /// <summary>
        /// First thing run on entering the Initialised state, before the services are told.
        /// </summary>
        protected virtual void OnStartInitialisedState()
        { }

        /// <summary>
        /// Last thing run on entering the Initialised state, after the services were told.
        /// </summary>
        protected virtual void StartInitialisedState()
        { }

        protected virtual void OnDirectorDispose()
        { }

        /// <summary>
        /// Called when the application comes back from a pause, after the services were told.
        /// </summary>
        protected virtual void OnDirectorResume()
        { }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Builds the lifecycle state machine and enters AddServices. Runs once per director.
        /// </summary>
        protected void StartLifecycle()
        {
            if (m_lifecycleStarted)
            {
                return;
            }
            m_lifecycleStarted = true;

            m_fsm = new FSM<DirectorFSM>();
            m_fsm.AddStateBinding(DirectorFSM.State.AddServices, EnterAddServicesState, UpdateAddServicesState);
            m_fsm.AddStateBinding(DirectorFSM.State.CustomInitialisation, StartCustomInitialisationState, UpdateCustomInitialisationState);
            m_fsm.AddStateBinding(DirectorFSM.State.Initialised, EnterInitialisedState);
            m_fsm.Start(DirectorFSM.State.AddServices);
        }

        protected bool IsDirectorDisposed()
        {
            return m_disposed;
        }

        private void EnterAddServicesState()
        {
            OnStartAddServicesState();

            // Factories first: services may create things through them while completing.
            m_factoryProvider.CompleteInitialisation(this);
            m_serviceProvider.CompleteInitialisation(this);
        }

        private void EnterInitialisedState()
        {
            OnStartInitialisedState();
            m_serviceProvider.StartInitialisedState();
            StartInitialisedState();
        }

        /// <summary>
        /// Runs the current state's update, then every service's ServiceUpdate.
        /// </summary>
        protected void UpdateDirector()
        {
            if (!m_lifecycleStarted || m_disposed)
            {
                return;
            }

            m_fsm.UpdateFSM();
            m_serviceProvider.UpdateServices();
        }

        /// <summary>
        /// Runs OnDirectorDispose, then unregisters every service. Runs once.
        /// </summary>
        protected void DisposeDirector()
        {
            if (!m_lifecycleStarted || m_disposed)
            {
                return;
            }
            m_disposed = true;

            OnDirectorDispose();
            m_fsm.Stop();
            m_serviceProvider.UnregisterServices();
        }
        #endregion

        #region Unity Messages
        protected virtual void Update()
        {
            UpdateDirector();
        }

        protected virtual void OnDestroy()
        {
            DisposeDirector();
        }

        protected virtual void OnApplicationPause(bool paused)
        {
            if (!m_lifecycleStarted || m_disposed)
            {
                return;
            }

            if (paused)
            {
                m_serviceProvider.ApplicationPause();
            }
            else
            {
                m_serviceProvider.ApplicationResume();
                OnDirectorResume();
            }
        }

        protected virtual void OnApplicationQuit()
        {
            if (!m_lifecycleStarted || m_disposed)
            {
                return;
            }

            m_serviceProvider.ApplicationQuit();
        }
        #endregion
    }
}
