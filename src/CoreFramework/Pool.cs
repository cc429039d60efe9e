/*
 * Keeps a set of pre-created items of one type. m_itemInstances holds every item made, m_freeItems
 * those ready to hand out, and m_recyclableItems handed-out items that may be taken back. GetItem
 * pops a free item and sets this pool as its owner; ReturnToPool resets it, which clears the
 * owner, and pushes it back. When nothing is free, the pool first reclaims the oldest recyclable
 * item, then grows if expansion is allowed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace CoreFramework {
    public class Pool<T> : IPool where T : PooledItem, new() {
        #region Fields
        private const float k_expandRatio = 1.25f;

        private List<T> m_itemInstances;
        private Stack<T> m_freeItems;
        private Queue<T> m_recyclableItems;
        private bool m_canExpand;
        private Action<T, Dictionary<string, object>> m_creationDelegate;
        private Transform m_container;
        #endregion

        #region Properties
        public string m_name { get; private set; }
        #endregion

        #region Constructor
        public Pool (string poolName, int baseCapacity, bool canExpand, Action<T, Dictionary<string, object>> creationDelegate, Transform poolContainer) {
            m_name = poolName;
            m_canExpand = canExpand;
            m_creationDelegate = creationDelegate;
            m_container = poolContainer;

            CreatePool(poolName, baseCapacity);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Marks every instance as free again, including ones still in use, and drops all recycle
        /// tracking.
        /// </summary>
        public virtual void PoolReset() {
            m_freeItems.Clear();
            m_recyclableItems.Clear();
            for (int i = 0 ; i < m_itemInstances.Count ; i++) {
                m_itemInstances[i].Reset();
                m_freeItems.Push(m_itemInstances[i]);
            }
        }

        public void ReturnToPool(PooledItem itemToReturn) {
            T specificItem = itemToReturn as T;

            // An item without an owner was never handed out or was already returned, since Reset
            // clears the owner; ignoring it keeps an item from being pushed onto the free stack
            // twice.
            if(itemToReturn.OwnerPool != null && specificItem != null) {
                if(itemToReturn.OwnerPool == this) {
                    itemToReturn.Reset();
                    m_freeItems.Push(specificItem);
                    // Rotates the queue once, dropping only this item and keeping the others in
                    // their original order.
                    if(m_recyclableItems.Contains(specificItem)) {
                        int queued = m_recyclableItems.Count;
                        for(int i = 0 ; i < queued ; i++) {
                            T queuedItem = m_recyclableItems.Dequeue();
                            if(!ReferenceEquals(queuedItem, specificItem)) {
                                m_recyclableItems.Enqueue(queuedItem);
                            }
                        }
                    }
                } else {
                    Debug.LogWarningFormat("the owner of this item {0} doesn't match the name of this pool {1}. I'm returning it to the right pool.", itemToReturn.OwnerPool.m_name, m_name);
                    itemToReturn.OwnerPool.ReturnToPool(itemToReturn);
                }
            }
        }
        public PooledItem GetItem() {
            if(m_freeItems.Count == 0) {
                if(m_recyclableItems.Count > 0) {
                    var recycleItem = m_recyclableItems.Dequeue();
                    // Returned through the item, which reparents it to the pool container first.
                    recycleItem.ReturnToPool();
                } else if(m_canExpand) {
                    // Grows by 25 percent rounded up, and FillPool then creates the new slots:
                    // capacity 4 becomes 5 and adds one item, capacity 1 becomes 2.
                    m_itemInstances.Capacity = (int)System.Math.Ceiling(m_itemInstances.Capacity * k_expandRatio);
                    FillPool();
                    Debug.LogWarningFormat("{0} is expanding, the new size is {1}", m_name, m_itemInstances.Capacity);
                }
            }

            T newItem = null;

            // Returns null with a warning when nothing is free, nothing is recyclable and
            // expansion is off.
            if(m_freeItems.Count > 0) {
                newItem = m_freeItems.Pop();
                newItem.SetupPooledItem(this);
            } else {
                Debug.LogWarningFormat("There are no free items in pool '{0}'", m_name);
            }

            return newItem;
        }

        /// <summary>
        /// Queues the item as reclaimable, so GetItem can take it back, oldest first, when the free
        /// stack is empty.
        /// </summary>
        public PooledItem GetRecyclableItem() {
            var item = GetItem();
            if(item != null) {
                m_recyclableItems.Enqueue((T)item);
            }

            return item;
        }

        public string ContentToString() {
            return string.Format("Pool {0}: Capacity = {1} - Free items count = {2}", m_name, m_itemInstances.Count, m_freeItems.Count);
        }
        #endregion

        #region Private Methods
        private void FillPool() {
            // Creates one item for each slot between the current count and the list capacity; the
            // creation delegate gets the slot index and the pool container.
            for(int i = m_itemInstances.Count; i < m_itemInstances.Capacity; i++) {
                T newItem = new T();

                if(m_creationDelegate != null) {
                    m_creationDelegate(newItem, new Dictionary<string, object>() {
                            { PooledObjectsService.k_keyItemIndex, i },
                            { PooledObjectsService.k_keyPoolContainer,  m_container}});
                }

                newItem.Reset();

                m_itemInstances.Add(newItem);

                m_freeItems.Push(newItem);
            }
        }

        private void CreatePool(string poolName, int baseCapacity) {
            // A minimum of 1 also lets expansion grow the pool, since 1.25 times 1 rounds up to 2
            // while 0 would stay 0.
            baseCapacity = Mathf.Max(1, baseCapacity);

            m_itemInstances = new List<T>(baseCapacity);
            m_freeItems = new Stack<T>(baseCapacity);
            m_recyclableItems = new Queue<T>(baseCapacity);

            FillPool();
        }
        #endregion
    }
}
