/*
 * Loads PlayerCharacterData metadata from the Metadata/Characters folder, with every entry loaded
 * when the loader initialises.
 */
using CoreFramework;

namespace Goth
{
    public sealed class CharacterDataLoader : MetadataLoader<PlayerCharacterData>
    {
        private const string k_jsonMetadataFolderPath = "Metadata/Characters";

        public CharacterDataLoader()
        { }

        protected override void Init()
        {
            m_basePath = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }
    }
}
