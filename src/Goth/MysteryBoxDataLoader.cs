/*
 * Loads mystery box records from the Metadata/MysteryBoxes/ folder, all at once during
 * initialisation.
 */
using CoreFramework;
using CoreFramework.Json;
using UnityEngine;

namespace Goth
{
    public sealed class MysteryBoxDataLoader : MetadataLoader<MysteryBoxData>
    {
        private const string k_jsonMetadataFolderPath = "Metadata/MysteryBoxes/";

        protected override void Init()
        {
            m_basePath = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }
    }
}
