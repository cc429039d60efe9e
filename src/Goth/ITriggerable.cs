namespace Goth
{
    /// <summary>
    /// An object that reacts when it is triggered.
    /// </summary>
    public interface ITriggerable
    {
        /// <summary>
        /// Called when this object is triggered.
        /// </summary>
        void OnTriggered();
    }
}
