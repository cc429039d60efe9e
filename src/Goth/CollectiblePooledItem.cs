/*
 * Lets a physics collectible be reused from an object pool. GetPoolCreationDelegate returns a
 * callback that spawns the item through the factory with no parent, passes its object to
 * Initialise with the pool container taken from the data dictionary, and leaves it inactive.
 * Initialise caches the body and colliders and routes the pickable's collected and destroy-request
 * events to ReturnToPool. OnReset then restores gravity and trigger flags and deactivates the
 * object.
 */
using CoreFramework;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Goth
{
    public sealed class CollectiblePooledItem : PooledItem
    {
        private GothPickable m_pickable;
        private Rigidbody2D m_body;
        private Collider2D[] m_colliders;

        public CollectiblePooledItem() : base()
        {

        }

        public override void Initialise(GameObject gameObject, Transform poolContainer, params object[] args)
        {
            base.Initialise(gameObject, poolContainer, args);

           
            m_pickable = gameObject.GetComponentInChildren<GothPickable>();
            m_body = gameObject.GetComponentInChildren<Rigidbody2D>();
            m_colliders = gameObject.GetComponentsInChildren<Collider2D>();

            // Return to the pool when the pickable requests destruction or is collected
            m_pickable.OnRequestDestroy += OnRequestDestroy;
            m_pickable.OnCollected += OnCollected;
        }

        protected override void OnReset()
        {
            // Gravity goes back to the value SpawnPhysicsCollectible set. The two collider writes
            // rely on GetComponentsInChildren order and need at least two colliders in the
            // hierarchy, or the indexing throws.
            m_body.gravityScale = 1;

            // Circle collider reset
            m_colliders[0].isTrigger = true;

            // Floor collider reset
            m_colliders[1].isTrigger = false;

            m_gameObject.SetActive(false);

            base.OnReset();
        }

        public static Action<CollectiblePooledItem, Dictionary<string, object>> GetPoolCreationDelegate(LocalDirector localDirector, 
            LevelController levelController, string collectibleID)
        {
            // The factory is looked up once here and captured, along with the director, controller
            // and id, by every call of the callback.
            var collectibleFactory = localDirector.GetFactory<CollectibleFactory>();


            var creationFunc = new Action<CollectiblePooledItem, Dictionary<string, object>>((pooledItem, data) =>
            {
                // Spawn the collectible and assign the correct collectible type
                var collectible = collectibleFactory.SpawnPhysicsCollectible(localDirector, levelController, null, collectibleID);

                // Initialise the pooled item with this game object
                var poolContainer = (Transform)data.GetValueOrDefault("PoolContainer", null);

                // If data has no "PoolContainer" entry, the container passed on is null.
                pooledItem.Initialise(collectible.gameObject, poolContainer);

                pooledItem.m_gameObject.SetActive(false);
            });

            return creationFunc;
        }

        private void OnCollected()
        {
            ReturnToPool();
        }

        /// <summary>
        /// The collider argument is not used; any destroy request returns the item to the pool.
        /// </summary>
        private void OnRequestDestroy(Collider2D collider)
        {
            ReturnToPool();
        }
    }
}
