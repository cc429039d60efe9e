/*
 * Sets up the obstacle metadata loader so that every file under Metadata/Obstacles is loaded at
 * init. The factory then looks these entries up by archetype name.
 */
using CoreFramework;

namespace Goth
{
    public sealed class ObstacleDataLoader : MetadataLoader<ObstacleData>
    {
        private const string k_jsonMetadataFolderPath = "Metadata/Obstacles";

        public ObstacleDataLoader()
        {
        }

        protected override void Init()
        {
            m_basePath = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }
    }
}
