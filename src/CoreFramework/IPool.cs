namespace CoreFramework
{
    /// <summary>
    /// A pool of PooledItems seen without its item type, so items can return to their owner pool
    /// and services can keep pools of different item types together.
    /// </summary>
    public interface IPool
    {
        string m_name { get; }

        /// <summary>
        /// Hands out a free item, or null when the pool has none to give.
        /// </summary>
        PooledItem GetItem();

        void ReturnToPool(PooledItem itemToReturn);
    }
}
