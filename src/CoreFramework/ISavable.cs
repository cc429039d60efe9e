namespace CoreFramework
{
    /// <summary>
    /// Data saved to and loaded from a file through SaveDataService, which loads every registered
    /// savable once the game starts.
    /// </summary>
    public interface ISavable
    {
        /// <summary>
        /// Reads the saved file. False when there is none, and the default data is used instead.
        /// </summary>
        bool Load();

        /// <summary>
        /// Writes the file: at once when immediate, otherwise through the save queue.
        /// </summary>
        void Save(bool immediate);

        /// <summary>
        /// Registers with SaveDataService.
        /// </summary>
        void RegisterSavable();

        void LoadDefaultData();

        /// <summary>
        /// The save file's path, relative to the persistent data folder.
        /// </summary>
        string GetRelativeFilePath();
    }
}
