using CoreFramework;

namespace Goth
{
    public sealed class WeaponDataLoader : MetadataLoader<WeaponData>
    {
        /// <summary>
        /// Folder under which the weapon metadata JSON is loaded; every entry is read at
        /// initialisation.
        /// </summary>
        private const string k_jsonMetadataFolderPath = "Metadata/Weapons";

        protected override void Init()
        {
            m_basePath = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }
    }
}
