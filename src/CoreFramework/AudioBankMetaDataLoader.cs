namespace CoreFramework
{
	/// <summary>
	/// Bank files are read from Metadata/AudioBanks/, one JSON file per bank named after the bank
	/// id, and each bank is loaded the first time AudioService asks for it.
	/// </summary>
	public class AudioBankMetaDataLoader : MetadataLoader<AudioBankMetaData>
	{
		private const string k_jsonMetadataFolderPath = "Metadata/AudioBanks/";

		protected override void Init()
		{
			m_basePath = k_jsonMetadataFolderPath;
			m_loaderBehaviour = LoaderBehaviour.LoadIndividuallyWhenNeeded;
		}
	}
}
