/*
 * Declares a generic contract for event listeners, a contract for a state machine's event flag and
 * the ways a pool may pick its objects.
 */
namespace MoreMountains.Tools
{
    public interface MMEventListener<T> : MMEventListenerBase
    {
        void OnMMEvent(T eventType);
    }

    public interface MMIStateMachine
    {
        bool TriggerEvents { get; set; }
    }

    public enum PoolingMethods
    {
        OriginalOrder = 0,
        OriginalOrderSequential = 1,
        RandomBetweenObjects = 2,
        RandomPoolSizeBased = 3,
    }
}
