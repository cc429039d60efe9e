namespace CoreFramework
{
    /// <summary>
    /// When a MetadataLoader reads its items.
    /// </summary>
    public enum LoaderBehaviour
    {
        /// <summary>
        /// Every item in the folder is read when the loader is created.
        /// </summary>
        LoadAllAtInit,

        /// <summary>
        /// Each item is read the first time it is asked for.
        /// </summary>
        LoadIndividuallyWhenNeeded
    }
}
