namespace CoreFramework
{
    /// <summary>
    /// A metadata record read by a MetadataLoader. m_id is the name of the file it was read from,
    /// unless its Deserialize sets another.
    /// </summary>
    public interface IMetaDataSerializable : CoreFramework.Json.ISerializable
    {
        string m_id { get; set; }
    }
}
