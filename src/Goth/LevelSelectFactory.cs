/*
 * Builds the level select scene from Resources prefabs. PreloadData, a coroutine, must finish
 * first: it issues Resources.LoadAsync for every prefab the scene and its UI use, one after
 * another. CreateLevelSelect then instantiates the level area, 20 level doors, two elevators and
 * one character per player type. It wires their click events into a new LevelSelectController and
 * initialises the camera, level and UI controllers in order. CreateZoneButtons is a separate step
 * that builds one zone card per zone.
 */
using CoreFramework;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public sealed class LevelSelectFactory : Factory
    {
        #region Public constants

        /// <summary>
        /// Door x positions are traced in CreateLevel. The first door sits at origin.x + 7.5 + 6 =
        /// origin.x + 13.5, and each later door is 6 further along.
        /// </summary>
        public static readonly Vector3 k_initialDoorOffset = new Vector3(7.5f, 0f, 0f);

        public const float k_doorSpacing = 6f;
        
        public const int k_numLevelDoors = 20;
        
        /// <summary>
        /// The elevators are placed at origin.x + 7 on the left and origin.x + 145 on the right,
        /// leaving the doors, which span origin.x + 13.5 to origin.x + 134.5, between them.
        /// </summary>
        public const float k_elevatorOffsetLeft = 7f;

        public const float k_elevatorOffsetRight = 145f;

        #endregion Public constants

        #region Private constants

        /// <summary>
        /// This extra gap is added once, before the door at index 16. Doors 0 to 15 run from x 13.5
        /// to 103.5, and doors 16 to 19 run from 116.5 to 134.5, relative to the origin.
        /// </summary>
        private const float k_characterDoorSpace = 7f;

        /// <summary>
        /// One prefab path per player type. CreateCharacters asserts that a path exists for each
        /// type it builds, so adding a PlayerType needs an entry here.
        /// </summary>
        private readonly Dictionary<PlayerType, string> m_prefabPathsCharacters = new Dictionary<PlayerType, string>()
        {
            { PlayerType.Mavis, "Prefabs/Players/LevelSelect/LSCharacterMavis"},
            { PlayerType.Hank, "Prefabs/Players/LevelSelect/LSCharacterHank"},
            { PlayerType.Pedro, "Prefabs/Players/LevelSelect/LSCharacterPedro"},
            { PlayerType.Wendy, "Prefabs/Players/LevelSelect/LSCharacterWendy"},
        };

        private const string k_prefabPathLevel = "Prefabs/Levels/LevelSelectArea";
        private const string k_prefabPathZoneCardProgress = "Prefabs/UI/LevelSelect/ZoneCardProgress";
        private const string k_prefabPathZoneCardLocked = "Prefabs/UI/LevelSelect/ZoneCardLocked";
        private const string k_prefabPathZoneCardComplete = "Prefabs/UI/LevelSelect/ZoneCardComplete";
        private const string k_prefabPathLevelDoor = "Prefabs/LevelSelect/LevelDoor";
        private const string k_prefabPathElevator = "Prefabs/LevelSelect/Elevator";

        #endregion Private constants

        #region Public properties

        /// <summary>
        /// Becomes true only after PreloadData has run to completion.
        /// </summary>
        public bool PreLoadedData { get { return m_preLoadedData; } }

        #endregion Public properties

        #region Private variables

        bool m_preLoadedData = false;

        #endregion Private variables

        #region Public methods

        /// <summary>
        /// Construction order matters. The level view must exist before the camera is initialised
        /// with its pan component and origin, and characters need that view. The controller and UI
        /// are initialised last, once every view they receive has been built.
        /// </summary>
        public LevelSelectController CreateLevelSelect(LocalDirector localDirector,
            LevelSelectUIController uiController, LevelSelectCameraController cameraController)
        {
            // A missing preload is only logged, and creation continues.
            if(!m_preLoadedData)
            {
                Debug.LogError("Level select data has not been preloaded before creation");
            }

            LevelSelectController levelSelectController = new LevelSelectController(localDirector,
                uiController, cameraController);

            LevelSelectView levelSelectView = CreateLevel(levelSelectController, cameraController);
            cameraController.Initialise(levelSelectView, levelSelectView.CameraPan, levelSelectView.OriginPoint);

            Dictionary<PlayerType, LevelSelectCharacterController> characters = CreateCharacters(localDirector,
                levelSelectView, uiController);

            levelSelectController.Initialise(levelSelectView, characters);
            uiController.Initialise(localDirector, levelSelectController, cameraController);

            return levelSelectController;
        }

        #region Preloading

        /// <summary>
        /// The loads run strictly one at a time: each request is awaited before the next is issued.
        /// This method keeps no reference to the loaded assets. Running it a second time logs an
        /// error but loads everything again.
        /// </summary>
        public System.Collections.IEnumerator PreloadData()
        {
            if (m_preLoadedData)
            {
                Debug.LogError("Level select data has already been loaded");
            }

            // Preload all of the level selection prefabs, as well as the UI prefabs that are used by the
            // level select controllers
            List<string> prefabsToLoad = new List<string>()
            {
                k_prefabPathLevel,
                k_prefabPathZoneCardProgress,
                k_prefabPathZoneCardLocked,
                k_prefabPathZoneCardComplete,
                k_prefabPathLevelDoor,
                k_prefabPathElevator,
                "Prefabs/UI/LevelSelect/ZoneSelectUI",
                "Prefabs/UI/LevelSelect/LevelSelectUI",
                "Prefabs/UI/LevelSelect/CharacterSelectUI",
                "Prefabs/UI/LevelSelect/LevelInfoUI",
                "Prefabs/UI/LevelSelect/CharacterUIElement",
                "Prefabs/UI/LootBox/LootBoxStoreUI",
            };

            prefabsToLoad.Add("Prefabs/UI/LevelSelect/LevelSelectDebugMenu");

            // Adds every character prefab from the table, so each player type's level select
            // character is included.
            prefabsToLoad.AddRange(m_prefabPathsCharacters.Values);

            foreach(string path in ZoneCardUIView.k_prefabPathsZoneIcons)
            {
                prefabsToLoad.Add(path);
            }

            // Preload
            ResourceRequest loadRequest = null;
            foreach (string prefabPath in prefabsToLoad)
            {
                loadRequest = Resources.LoadAsync(prefabPath);
                // The lambda captures loadRequest, which is reassigned on each iteration. Because
                // the loop waits here until isDone, the lambda always checks the request just
                // issued.
                yield return new WaitUntil(() => loadRequest.isDone);
            }

            m_preLoadedData = true;
        }

        #endregion Preloading

        /// <summary>
        /// Creates one card for each zone from 1 to ProgressionService.k_numZones, in order. An
        /// unlocked and complete zone gets the Complete prefab, an unlocked incomplete zone gets
        /// the Progress prefab, and a locked zone gets the Locked prefab whatever its completion
        /// flag.
        /// </summary>
        public List<ZoneCardUIView> CreateZoneButtons(LevelSelectController levelSelectController,
            ProgressionService progressionService, Transform zonesContainer)
        {
            // Despite its name, this holds the instantiated card object, not the prefab asset.
            GameObject prefab = null;
            List<ZoneCardUIView> zoneCards = new List<ZoneCardUIView>();

            for (int index = 1; index <= ProgressionService.k_numZones; ++index)
            {
                bool isUnlockedForPlay = progressionService.IsZoneUnlocked(index);
                bool isZoneComplete = progressionService.IsZoneComplete(index);

                if (isUnlockedForPlay)
                {
                    if (isZoneComplete)
                    {
                        prefab = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathZoneCardComplete, zonesContainer);
                    }
                    else
                    {
                        prefab = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathZoneCardProgress, zonesContainer);
                    }
                }
                else
                {
                    prefab = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathZoneCardLocked, zonesContainer);
                }


                ZoneCardUIView cardButton = prefab.GetComponentOrAssert<ZoneCardUIView>();
                cardButton.Initialise(levelSelectController, progressionService, index, isUnlockedForPlay, isZoneComplete);
                zoneCards.Add(cardButton);
            }

            return zoneCards;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Instantiates the level area, lays out the doors and both elevators under their
        /// containers, and subscribes the controller to their clicks. It hands them to the view and
        /// returns the root deactivated.
        /// </summary>
        LevelSelectView CreateLevel(LevelSelectController levelSelectController, LevelSelectCameraController cameraController)
        {
            GameObject levelRootObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathLevel);
            LevelSelectView levelSelectView = levelRootObject.GetComponentOrAssert<LevelSelectView>();

            GameObject instantiatedObject = null;

            // Create the doors
            List<LevelDoorView> levelDoorViews = new List<LevelDoorView>(k_numLevelDoors);
            // The z value comes from k_initialDoorOffset, which is 0, and y is the origin's y.
            Vector3 localOffset = k_initialDoorOffset;
            localOffset.x += levelSelectView.OriginPoint.x + k_doorSpacing;
            localOffset.y += levelSelectView.OriginPoint.y;

            for (int index = 0; index < k_numLevelDoors; ++index)
            {
                if(index == 16)
                {
                    localOffset.x += k_characterDoorSpace;
                }

                // Each door is a new instance, placed at the current offset, which then advances
                // by k_doorSpacing.
                instantiatedObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathLevelDoor,
                    levelSelectView.DoorContainer);

                instantiatedObject.transform.localPosition = localOffset;
                localOffset.x += k_doorSpacing;

                LevelDoorView doorView = instantiatedObject.GetComponentOrAssert<LevelDoorView>();
                doorView.OnDoorClicked += levelSelectController.OnDoorClicked;
                levelDoorViews.Add(doorView);
            }

            // Create elevators
            LevelSelectElevatorView leftElevatorView = null;
            LevelSelectElevatorView rightElevatorView = null;

            // The explicit cast turns the Vector2 origin into a Vector3 with z = 0.
            Vector3 elevatorPosition = (Vector3)levelSelectView.OriginPoint;

            // Left elevator
            elevatorPosition.x += k_elevatorOffsetLeft;
            instantiatedObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathElevator,
                   levelSelectView.ElevatorContainer);
            instantiatedObject.transform.localPosition = elevatorPosition;

            leftElevatorView = instantiatedObject.GetComponentOrAssert<LevelSelectElevatorView>();
            // The left elevator starts without the lock shown, and the right one starts with it.
            leftElevatorView.Initialise(false);

            // Right elevator
            elevatorPosition = (Vector3)levelSelectView.OriginPoint;
            elevatorPosition.x += k_elevatorOffsetRight;
            instantiatedObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathElevator,
                levelSelectView.ElevatorContainer);
            instantiatedObject.transform.localPosition = elevatorPosition;

            rightElevatorView = instantiatedObject.GetComponentOrAssert<LevelSelectElevatorView>();
            rightElevatorView.Initialise(true);

            leftElevatorView.OnClicked += levelSelectController.OnElevatorLeftClicked;
            rightElevatorView.OnClicked += levelSelectController.OnElevatorRightClicked;

            levelSelectView.Initialise(levelDoorViews, cameraController, leftElevatorView, rightElevatorView);

            // The level root is returned inactive.
            levelRootObject.SetActive(false);
            return levelSelectView;
        }

        /// <summary>
        /// Builds one controller and view per PlayerType, skipping the enum value 0 and
        /// PlayerType.All. Each character's walk speed comes from the metadata item named after the
        /// enum member. Every character object is left inactive.
        /// </summary>
        Dictionary<PlayerType, LevelSelectCharacterController> CreateCharacters(LocalDirector localDirector,
            LevelSelectView levelSelectView, LevelSelectUIController levelSelectUIController)
        {
            Dictionary<PlayerType, LevelSelectCharacterController> characterControllers
                = new Dictionary<PlayerType, LevelSelectCharacterController>();

            CharacterDataLoader charLoader = GlobalDirector.Service<MetadataService>().GetLoader<PlayerCharacterData>() as CharacterDataLoader;
            PlayerCharacterData data;

            System.Array values = System.Enum.GetValues(typeof(PlayerType));
            foreach (PlayerType element in values)
            {
                if ((int)element != 0 && element != PlayerType.All)
                {
                    data = charLoader.GetItem(element.ToString());

                    LevelSelectCharacterController characterController = new LevelSelectCharacterController(localDirector,
                        levelSelectView, levelSelectUIController, element);

                    GameObject instantiatedObject = ResourceUtils.LoadAndInstantiateGameObject(
                        m_prefabPathsCharacters.GetValueOrAssert(element));
                        
                    // Unlike the other lookups in this class, this uses plain GetComponent, so a
                    // missing component is not asserted here.
                    LevelSelectCharacterView characterView = instantiatedObject.GetComponent<LevelSelectCharacterView>();
                    characterView.Initialise(data.m_walkSpeed);
                    characterController.Initialise(characterView, levelSelectView.OriginPoint);
                    instantiatedObject.SetActive(false);

                    // Keys are unique because each enum member is visited once.
                    characterControllers.Add(element, characterController);
                }
            }

            return characterControllers;
        }


        #endregion Private methods
    }
}
