/*
 * Configures a metadata loader that reads every pool page from the Metadata/ObjectPoolPages/
 * folder when it initialises.
 */
namespace CoreFramework {
    public class ObjectPoolPageDataLoader : MetadataLoader<ObjectPoolPageData> {
        private const string k_jsonMetadataFolderPath = "Metadata/ObjectPoolPages/";

        protected override void Init() {
            m_basePath       = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }
    }
}
