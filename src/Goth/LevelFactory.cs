/*
 * Builds a playable level in two phases. PreloadData is a coroutine that loads the level,
 * character, camera, input and level UI prefabs asynchronously, one after another, and then sets a
 * flag. CreateLevel instantiates the camera, the input manager and the level prefab, finds the
 * LevelUIController already in the scene, looks up the level's LevelData and passes all of them to
 * a new LevelController. The level's light colours are applied to the camera's LightMoodComponent
 * only when the controller reports that it has initialised.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CoreFramework;

namespace Goth
{
    public sealed class LevelFactory : Factory
    {
        #region Const
        private const string k_levelsPrefabPath = "Prefabs/Levels/";
        private const string k_cameraPrefabName = "Prefabs/Camera/LevelCamera";
        private const string k_inputManagerPrefabName = "Prefabs/InputManager";
        #endregion

        #region Variables
        // State
        private bool m_preLoadedData;
        #endregion

        #region Properties
        public bool PreLoadedData
        {
            get
            {
                return m_preLoadedData;
            }
        }
        #endregion

        #region Functions
        public LevelController CreateLevel(LocalDirector localDirector, int zoneNumber, int levelNumber, string levelPrefabName, PlayerType playerType)
        {
            // This only logs an error, and creation continues even if the preload has not
            // finished.
            if (!m_preLoadedData)
            {
                Debug.LogError("Level data has not been preloaded before creation");
            }

            // Create Level Controller
            LevelController levelController = null;

            // Create objects and components

            // Create camera
            GameObject cameraObject = ResourceUtils.LoadAndInstantiateGameObject(k_cameraPrefabName);
            LevelCameraController cameraController = cameraObject.GetComponentOrAssert<LevelCameraController>();

            // Create input manager
            var inputManager = ResourceUtils.LoadAndInstantiateGameObject(k_inputManagerPrefabName);

            // Create level
            string levelPath = k_levelsPrefabPath + levelPrefabName;
            // If a prefab exists at the base path plus the current first-level variation suffix,
            // that variant replaces the base name. For example, Level1 with a suffix _B becomes
            // Level1_B when Prefabs/Levels/Level1_B loads.
            if(Resources.Load(levelPath + FirstLevelVariationsConfig.GetFirstLevelVariation().LevelNameSuffix) != null)
            {
                levelPrefabName += FirstLevelVariationsConfig.GetFirstLevelVariation().LevelNameSuffix;
                levelPath = k_levelsPrefabPath + levelPrefabName;
            }
            GameObject levelObject = ResourceUtils.LoadAndInstantiateGameObject(levelPath);
            var levelView = levelObject.FindComponent<LevelView>();

            //request from scene, i was useless to get it from a factory call
            LevelUIController levelUIController = GameObject.FindObjectOfType(typeof(LevelUIController)) as LevelUIController;

            // The lookup uses the possibly suffixed prefab name, so a variant prefab needs its own
            // metadata entry under that name.
            var levelData = GlobalDirector.Service<MetadataService>().GetLoader<LevelData>().GetItem(levelPrefabName);

            // Create Level Controller
            levelController = new LevelController(localDirector, zoneNumber, levelNumber, levelData, levelView, cameraController, levelUIController, playerType);
            // The IsInitialised check means a later firing of OnLevelInitialised does not
            // initialise the light effect again or overwrite its saved colours.
            levelController.OnLevelInitialised += delegate {
                var lightEffect = cameraObject.FindComponent<LightMoodComponent>();
                if (!lightEffect.IsInitialised())
                {
                    lightEffect.Initialise(cameraController.Camera);
                    foreach (KeyValuePair<LightType, Color> entry in levelData.m_colours)
                    {
                        lightEffect.SetColour(entry.Value, entry.Key);
                    }
                    // This is called after every SetColour, so the saved set includes all of the
                    // level's colours.
                    lightEffect.SaveColours();
                }
            };
            

            return levelController;
        }

        public IEnumerator PreloadData(string levelPrefabName, PlayerType playerType)
        {
            // A repeat call only logs an error; the prefabs are requested again and the flag stays
            // true.
            if (m_preLoadedData)
            {
                Debug.LogError("Level data has already been loaded");
            }

            var characterLoader = GlobalDirector.Service<MetadataService>().GetLoader<PlayerCharacterData>() as CharacterDataLoader;
            PlayerCharacterData characterData = characterLoader.GetItem(playerType.ToString());

            string levelPrefabPath = k_levelsPrefabPath + levelPrefabName;

            List<string> prefabsToLoad = new List<string>() {
                levelPrefabPath,
                characterData.m_prefabPath,
                k_cameraPrefabName,
                k_inputManagerPrefabName,
                "Prefabs/UI/Level/DeathCanvas",
                "Prefabs/UI/Level/LevelFailedContainer",
                "Prefabs/UI/Level/LevelSuccessContainer",
                "Prefabs/UI/Level/BoostSelectionUI",
                "Prefabs/UI/Level/LevelPauseUI",
                "Prefabs/UI/Level/LevelDebugUI"
            };

            ResourceRequest loadRequest = null;
            foreach (var prefabPath in prefabsToLoad)
            {
                loadRequest = Resources.LoadAsync(prefabPath);
                // Each request is waited on before the next one starts, and the flag is set only
                // after the last one is done, so the caller must run this coroutine to completion
                // before calling CreateLevel.
                yield return new WaitUntil(() => loadRequest.isDone);
            }
            
            m_preLoadedData = true;
        }
        #endregion
    }
}
