/*
 * Base for services owned by a director, with empty lifecycle hooks for update, pause, resume,
 * quit and unregister. CompleteInitialisation stores the owner before calling
 * OnCompleteInitialisation, so overrides can use m_ownerDirector. IsServiceReady reports true
 * unless overridden.
 */
namespace CoreFramework
{
	public abstract class Service
	{
        #region Virtuals
        public virtual void OnUnregister()
        { }

        public virtual void ServiceUpdate()
        { }
        
        public virtual void OnApplicationPause()
        { }

        public virtual void OnApplicationResume()
        { }
        
		public virtual void OnApplicationQuit()
        { }
        #endregion

        #region Public
        public void CompleteInitialisation(Director localDirector)
        {
            m_ownerDirector = localDirector;
            OnCompleteInitialisation();
        }

        public virtual void OnCompleteInitialisation()
        {}

        public virtual void StartInitialisedState()
        {}

        public virtual bool IsServiceReady()
        {
            return true;
        }

        #endregion

        #region Protected
        protected Director m_ownerDirector;
        #endregion
    }
}
