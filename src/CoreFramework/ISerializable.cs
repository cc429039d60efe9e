namespace CoreFramework.Json
{
    /// <summary>
    /// Something that converts to and from the plain objects JsonWrapper reads and writes.
    /// </summary>
    public interface ISerializable
    {
        /// <summary>
        /// The data to write: usually a JsonDictionary, or null when the type is never written.
        /// </summary>
        object Serialize();

        /// <summary>
        /// Fills this object from parsed data (usually a Dictionary&lt;string, object&gt;).
        /// </summary>
        void Deserialize(object data);
    }
}
