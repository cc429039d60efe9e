/*
 * Base for factories bound to a director: CompleteInitialisation records the owning director
 * before running the OnCompleteInitialisation hook, so overrides can already use m_ownerDirector.
 */
namespace CoreFramework
{	
	public abstract class Factory 
	{
        #region Virtuals
        protected virtual void OnCompleteInitialisation()
        { }
        #endregion

        #region Public
        public void CompleteInitialisation(Director localDirector)
        {
            m_ownerDirector = localDirector;
            OnCompleteInitialisation();
        }
        #endregion

        #region Protected
        protected Director m_ownerDirector;
        #endregion
    }
}
