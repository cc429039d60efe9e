/*
 * Configures the EnemyData metadata loader to read from the Metadata/Enemies folder using the
 * load-all-at-init behaviour.
 */
using CoreFramework;

namespace Goth
{
    public sealed class EnemyDataLoader : MetadataLoader<EnemyData>
    {
        private const string k_jsonMetadataFolderPath = "Metadata/Enemies";

        protected override void Init()
        {
            m_basePath = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }
    }
}
