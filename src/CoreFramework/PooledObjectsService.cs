/*
 * Groups object pools into pages: each page ID maps item IDs to pools, and each page has a
 * GameObject under a PooledObjects container attached to the owning director.
 * OnCompleteInitialisation must run before any page is built, because it creates that container
 * and fetches the pool metadata loader. CreatePagePool builds pools from page metadata using
 * prefab-loading creation delegates, and AppendPagePool adds one pool with a caller's delegate.
 * SpawnObject takes an item from the named pool and places it in the scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework {
    public class PooledObjectsService: Service {
        #region Const
        public const string k_keyItemIndex          = "ItemIndex";
        public const string k_keyPoolContainer      = "PoolContainer";

        private const string k_parentGameObjectName = "PooledObjects";
        #endregion

        #region Fields
        Transform m_objectsContainer;
        /// <summary>
        /// Page ID to item ID to pool; filled together with m_pageGameObjects, which CleanPage
        /// relies on when it checks only this dictionary.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, IPool>> m_poolsDictionary = new Dictionary<string, Dictionary<string, IPool>>();

        private readonly Dictionary<string, GameObject> m_pageGameObjects = new Dictionary<string, GameObject>();

        private ObjectPoolPageDataLoader m_pageDataLoader;
        #endregion

        #region Constructor
        public PooledObjectsService (): base() { }
        #endregion

        #region Service Methods
        public override void OnCompleteInitialisation() {
            var parentObject = new GameObject(k_parentGameObjectName);
            m_objectsContainer = parentObject.transform;

            m_objectsContainer.SetParent(m_ownerDirector.transform);
            m_objectsContainer.localPosition = Vector3.zero;

            // The as cast gives null if the registered loader is of another type.
            m_pageDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<ObjectPoolPageData>() as ObjectPoolPageDataLoader;
        }

        public override void OnUnregister() {
            Clear();
        }
        #endregion

        #region Public Methods
        public void CreatePagePool<T>(string pageID) where T : PooledItem, new() {
            if(!m_pageGameObjects.ContainsKey(pageID)) {
                var page = new GameObject(pageID);
                page.transform.SetParent(m_objectsContainer);
                page.transform.localPosition = Vector3.zero;

                m_pageGameObjects[pageID] = page;
            }

            if(!m_poolsDictionary.ContainsKey(pageID)) {
                m_poolsDictionary.Add(pageID, new Dictionary<string, IPool>());
            }
            
            // Every definition on the page becomes an expandable Pool<T>, replacing any pool
            // already stored under the same item ID.
            var poolsDefinitions = m_pageDataLoader.GetItem(pageID).m_objectData;

            foreach (var objectPoolDefinition in poolsDefinitions) {
                var poolEntryKey = objectPoolDefinition.Key;
                var poolEntryDefinition = objectPoolDefinition.Value;

                var itemCreationDelegate = BuildPooledItem<T>(poolEntryKey, poolEntryDefinition.m_prefabPath);
                m_poolsDictionary[pageID][poolEntryKey] = new Pool<T>(poolEntryKey, poolEntryDefinition.m_defaultAmount, true, itemCreationDelegate, m_pageGameObjects[pageID].transform);
            }
        }

        public void AppendPagePool<T>(string pageID, string itemID, int defaultPoolSize, Action<T, Dictionary<string, object>> creationDelegate) where T : PooledItem, new() {
            if(!m_pageGameObjects.ContainsKey(pageID)) {
                var page = new GameObject(pageID);
                page.transform.SetParent(m_objectsContainer);
                page.transform.localPosition = Vector3.zero;

                m_pageGameObjects[pageID] = page;
            }

            if(!m_poolsDictionary.ContainsKey(pageID)) {
                m_poolsDictionary.Add(pageID, new Dictionary<string, IPool>());
            }

            m_poolsDictionary[pageID][itemID] = new Pool<T>(itemID, defaultPoolSize, true, creationDelegate, m_pageGameObjects[pageID].transform);
        }

        public void Clear() {
            // Destroying the page objects also destroys pooled objects still parented beneath
            // them.
            var gameObjectsEnumerator = m_pageGameObjects.GetEnumerator();
            while(gameObjectsEnumerator.MoveNext()) {
                UnityEngine.Object.Destroy(gameObjectsEnumerator.Current.Value);
            }
            m_pageGameObjects.Clear();
            m_poolsDictionary.Clear();
        }

        public void CleanPage(string pageId) {
            if(m_poolsDictionary.ContainsKey(pageId)) {
                UnityEngine.Object.Destroy(m_pageGameObjects[pageId]);
                m_pageGameObjects.Remove(pageId);
                m_poolsDictionary.Remove(pageId);
            }
        }

        public PooledItem SpawnObject(string pageID, string objectID, Vector3 position, Quaternion rotation = new Quaternion()) {
            if(!m_poolsDictionary.ContainsKey(pageID)) {
                // An unknown page or object ID logs an error and returns null without touching any
                // pool.
                Debug.LogErrorFormat("No pageId exist of type {0}", pageID);
                return null;
            }
            if(!m_poolsDictionary[pageID].ContainsKey(objectID)) {
                Debug.LogErrorFormat("No pooled object exist of type {0}", objectID);
                return null;
            }

            var pool = m_poolsDictionary[pageID][objectID];
            var pooledObject = pool.GetItem();

            // The default parameter is the all-zero quaternion, which is not a valid rotation, so
            // it is replaced by identity; callers that pass no rotation get an unrotated object.
            if(rotation.Equals(new Quaternion())) {
                rotation = Quaternion.identity;
            }
            pooledObject.Spawn(position, rotation);
            return pooledObject;
        }

        public GameObject SpawnObject(string pageID, string objectID, Transform parentNode) {
            if(!m_poolsDictionary.ContainsKey(pageID)) {
                Debug.LogErrorFormat("No pageId exist of type {0}", pageID);
                return null;
            }

            if(!m_poolsDictionary[pageID].ContainsKey(objectID)) {
                Debug.LogErrorFormat("No pooled object exist of type {0}", objectID);
                return null;
            }

            var pool = m_poolsDictionary[pageID][objectID];
            var pooledObject = pool.GetItem();

            pooledObject.Spawn(parentNode);
            // Unlike the other overload, returns the GameObject rather than the PooledItem.
            return pooledObject.m_gameObject;
        }
        #endregion

        #region Private Methods
        private Action<T, Dictionary<string, object>> BuildPooledItem<T>(string key, string prefabPath) where T : PooledItem {
            // The returned delegate captures the key and prefab path, and Pool calls it once per
            // new slot. It instantiates the prefab, names it after the key, parents it to the page
            // container taken from the data dictionary, and leaves it inactive until spawned.
            return (pooledItem, data) => {
                var poolObject = ResourceUtils.LoadAndInstantiateGameObject(prefabPath);

                poolObject.name = key;

                var poolContainer = (Transform)data.GetValueOrAssert<string, object>(k_keyPoolContainer);
                pooledItem.Initialise(poolObject, poolContainer);
                pooledItem.m_gameObject.SetActive(false);
            };
        }
        #endregion
    }
}
