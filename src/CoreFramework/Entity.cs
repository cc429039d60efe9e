namespace CoreFramework
{
    /// <summary>
    /// Base of the plain (non-MonoBehaviour) objects a scene owns: the scene and level
    /// controllers, characters, obstacles, projectiles and the like.
    ///
    /// An entity belongs to the LocalDirector it is constructed with. It registers with that
    /// director at once, so the director calls EntityUpdate every frame (after its own services
    /// update) until the entity is disposed. Dispose unregisters the entity and calls
    /// OnEntityDispose, once. Entities still alive when their director is destroyed (the scene is
    /// unloaded) are disposed by it, so OnEntityDispose is where subscriptions to global services
    /// must be removed.
    /// </summary>
    public abstract class Entity
    {
        #region Protected
        protected LocalDirector m_localDirector;
        #endregion

        #region Private
        private readonly System.Action m_updateCallback;
        private readonly System.Action m_disposeCallback;
        private bool m_disposed;
        #endregion

        #region Constructor
        protected Entity(LocalDirector localDirector)
        {
            m_localDirector = localDirector;

            // Stored once, so the very same delegates are later removed.
            m_updateCallback = EntityUpdate;
            m_disposeCallback = Dispose;

            if (m_localDirector != null)
            {
                m_localDirector.AddUpdateCallback(m_updateCallback);
                m_localDirector.AddDisposeCallback(m_disposeCallback);
            }
        }
        #endregion

        #region Public
        /// <summary>
        /// Stops the updates and releases the entity: OnEntityDispose runs once, later calls do
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }
            m_disposed = true;

            if (m_localDirector != null)
            {
                m_localDirector.RemoveUpdateCallback(m_updateCallback);
                m_localDirector.RemoveDisposeCallback(m_disposeCallback);
            }

            OnEntityDispose();
        }
        #endregion

        #region Virtual Hooks
        /// <summary>
        /// Called every frame by the owning director until the entity is disposed.
        /// </summary>
        public virtual void EntityUpdate()
        { }

        /// <summary>
        /// Called once by Dispose: release views, subscriptions and sounds here.
        /// </summary>
        public virtual void OnEntityDispose()
        { }
        #endregion
    }
}
