/*
 * Wraps a pooled GameObject and its transform, records which pool owns it while it is handed out,
 * and moves it between the pool container and the scene on spawn and return. Subclasses hook into
 * OnSpawned and OnReset.
 */
using UnityEngine;

namespace CoreFramework {
    public class PooledItem {
        #region Fields
	    private IPool m_ownerPool;

        private Transform m_poolContainer;
        #endregion

        #region Properties
        public GameObject m_gameObject { get; private set; }

        public Transform m_transform { get; private set; }

        public IPool OwnerPool {
            get {
                return m_ownerPool;
            }
        }
        #endregion

        #region Public Methods
        public void Initialise(GameObject gameObject, Transform poolContainer) {
            Initialise(gameObject, poolContainer, null);
        }

        public virtual void Initialise(GameObject gameObject, Transform poolContainer, params object[] args) {
            m_gameObject = gameObject;
            m_transform = m_gameObject.transform;
            m_transform.SetParent(poolContainer);

            m_poolContainer = poolContainer;
        }

        public void SetupPooledItem(IPool ownerPool) {
            m_ownerPool = ownerPool;
	    }

        public void Reset(){
            // Clearing the owner marks the item as free, so later ReturnToPool calls do nothing
            // until the pool hands it out again.
            m_ownerPool = null;
            OnReset();
        }

        public void ReturnToPool() {
            if(m_ownerPool != null) {
                // Reparents to the pool container before the pool resets the item and pushes it
                // back as free.
                m_transform.SetParent(m_poolContainer);
                m_ownerPool.ReturnToPool(this);
            }
        }

        public void Spawn(Vector3 position, Quaternion rotation) {
            this.m_gameObject.SetActive(true);
            this.m_transform.position = position;
            this.m_transform.rotation = rotation;

            OnSpawned ();
        }

        public void Spawn(Transform parentNode) {
            this.m_gameObject.SetActive(true);
            this.m_gameObject.transform.SetParent(parentNode);
            // Places the object at the parent's origin with no local rotation.
            this.m_gameObject.transform.localPosition = Vector3.zero;
            this.m_gameObject.transform.localRotation = Quaternion.identity;

            OnSpawned ();
        }
        #endregion

        #region Virtual
        protected virtual void OnSpawned(){
        }

        protected virtual void OnReset(){
        }
        #endregion
    }
}
