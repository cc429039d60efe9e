/*
 * Points the generic MetadataLoader at the Metadata/Boosts folder for BoostData entries and picks
 * the LoadAllAtInit behaviour; Init sets both base-class fields.
 */
using CoreFramework;

namespace Goth
{
    public sealed class BoostDataLoader : MetadataLoader<BoostData>
    {
        #region Constants

        private const string k_jsonMetadataFolderPath = "Metadata/Boosts";

        #endregion // Constants

        #region MetadataLoader implementation

        protected override void Init()
        {
            m_basePath = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }

        #endregion // MetadataLoader implementation
    }
}
