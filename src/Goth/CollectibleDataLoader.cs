/*
 * Points the generic metadata loader for CollectibleData at the Metadata/Collectibles folder and
 * has it load every entry during Init.
 */
using CoreFramework;

namespace Goth
{
    public sealed class CollectibleDataLoader : MetadataLoader<CollectibleData>
    {
        private const string k_jsonMetadataFolderPath = "Metadata/Collectibles";

        #region MetadataLoader Overrides

        protected override void Init()
        {
            m_basePath = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }

        #endregion
    }
}
