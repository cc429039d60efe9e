/*
 * Configures the base MetadataLoader for dialog sequence data: Init sets the folder path and the
 * loading behaviour the base uses, and GothDialogService looks this loader up to fetch sequences
 * by id.
 */
using CoreFramework;

namespace Goth
{
    /// <summary>
    /// Loads metadata for dialog sequences.
    /// </summary>
    public sealed class DialogSequenceDataLoader : MetadataLoader<DialogSequenceData>
    {
        private const string k_jsonMetadataFolderPath = "Metadata/Dialogs/";

        protected override void Init()
        {
            m_basePath = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadIndividuallyWhenNeeded;
        }
	}
}
