/*
 * Loads every level definition under Metadata/Levels/ when the loader initialises. A level counts
 * as a tutorial when its number is strictly below the revive config's first level index.
 */
using CoreFramework;
using CoreFramework.Json;
using UnityEngine;

namespace Goth
{
    public sealed class LevelDataLoader : MetadataLoader<LevelData>
    {
        #region Const
        private const string k_jsonMetadataFolderPath = "Metadata/Levels/";
        #endregion

        #region Functions
        protected override void Init()
        {
            m_basePath = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }

        public bool IsLevelTutorial(int levelNumber)
        {
            return levelNumber < ReviveConfig.GetIndexOfFirstLevelWithRv();
        }

        #endregion
    }
}
