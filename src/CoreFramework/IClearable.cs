namespace CoreFramework
{
    /// <summary>
    /// Data that ClearDataService empties when a clear is requested.
    /// </summary>
    public interface IClearable
    {
        void ClearData();

        /// <summary>
        /// Registers with ClearDataService.
        /// </summary>
        void RegisterClearable();
    }
}
