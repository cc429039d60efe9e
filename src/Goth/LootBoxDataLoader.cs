/*
 * Metadata loader for LootBoxData that points at the "Metadata/LootBoxes/" folder and loads every
 * entry at initialisation.
 */
using CoreFramework;

namespace Goth
{
    public sealed class LootBoxDataLoader : MetadataLoader<LootBoxData>
    {
        #region Constants

        private const string k_jsonMetadataFolderPath = "Metadata/LootBoxes/";

        #endregion

        #region MetadataLoader implementation

        protected override void Init()
        {
            m_basePath = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }

        #endregion
    }
}
