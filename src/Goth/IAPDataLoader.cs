/*
 * Configures the IAPData metadata loader to read every item under Metadata/IAPs/ at
 * initialisation.
 */
using CoreFramework;

namespace Goth
{
	public sealed class IAPDataLoader : MetadataLoader<IAPData>
	{
		private const string k_jsonMetadataFolderPath = "Metadata/IAPs/";

		protected override void Init()
		{
			m_basePath = k_jsonMetadataFolderPath;
			m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
		}
	}
}
