/*
 * Scene component that holds the level select area's references and per-zone presentation. Awake
 * gathers the idle marker x positions. Initialise receives the doors, camera controller and
 * elevators from the factory, and Refresh must run after it. Refresh swaps materials for the zone,
 * assigns a zone level to each visible door and refreshes the right elevator's lock. The lookup
 * helpers find the nearest idle x position, or a door by its level number.
 */
using CoreFramework;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public sealed class LevelSelectView : MonoBehaviour
    {
        #region Editor variables

        [SerializeField]
        private CameraPanComponent m_cameraPan;

        [SerializeField]
        private Transform m_originContainer;

        [SerializeField]
        private Transform m_doorContainer;

        [SerializeField]
        private Transform m_elevatorContainer;

        [SerializeField]
        List<MeshRenderer> m_meshesBackground = null;

        [SerializeField]
        MeshRenderer m_meshPlatforms = null;

        [SerializeField]
        private List<Material> m_materialsBackground = null;

        [SerializeField]
        private List<Material> m_materialsPlatforms = null;

        [SerializeField]
        private GameObject m_containerIdleMarkers = null;

        #endregion Editor variables

        #region Private variables

        LevelSelectCameraController m_cameraController = null;

        List<float> m_idleXPositions = null;

        ProgressionService m_progressionService;

        LevelSelectElevatorView m_elevatorLeft;
        LevelSelectElevatorView m_elevatorRight;

        List<LevelDoorView> m_doorViews;

        #endregion Private variables

        #region Public properties

        public CameraPanComponent CameraPan { get { return m_cameraPan; } }

        /// <summary>
        /// This is the origin container's world position, with z dropped by the conversion to
        /// Vector2.
        /// </summary>
        public Vector2 OriginPoint { get { return m_originContainer.transform.position; } }

        public Transform DoorContainer { get { return m_doorContainer; } }

        public Transform ElevatorContainer { get { return m_elevatorContainer; } }

        public LevelSelectElevatorView ElevatorLeft { get { return m_elevatorLeft; } }
        public LevelSelectElevatorView ElevatorRight { get { return m_elevatorRight; } }

        #endregion Public properties

        #region Public methods
        /// <summary>
        /// The marker x positions are local x values, sorted ascending so GetCharacterIdlePosition
        /// can stop scanning early.
        /// </summary>
        void Awake()
        {
            var childrenObjects = m_containerIdleMarkers.GetChildrenObjects();
            m_idleXPositions = new List<float>();
            foreach(var idleMarker in childrenObjects)
            {
                m_idleXPositions.Add(idleMarker.transform.localPosition.x);
            }
            m_idleXPositions.Sort();
        }

        public void Initialise(List<LevelDoorView> doorViews, LevelSelectCameraController cameraController,
            LevelSelectElevatorView elevatorLeft, LevelSelectElevatorView elevatorRight)
        {
            m_progressionService = GlobalDirector.Service<ProgressionService>();

            m_doorViews = doorViews;
            m_cameraController = cameraController;
            m_elevatorLeft = elevatorLeft;
            m_elevatorRight = elevatorRight;
        }

        /// <summary>
        /// Material lists are indexed by zone number; a zone above the list count falls back to
        /// index 0. A zone equal to the count also falls back to index 0.
        /// </summary>
        public void Refresh(int zoneNumber)
        {
            // Swap the background and platform materials for the new zone
            int materialIndex = m_materialsBackground.Count <= zoneNumber ? 0 : zoneNumber;
            // Every background mesh receives the same material.
            foreach(var background in m_meshesBackground)
            {
                background.material = m_materialsBackground[materialIndex];
            }

            // The platform list is bounds-checked separately. For example, with 3 background and 5
            // platform materials, zone 4 uses background index 0 and platform index 4.
            materialIndex = m_materialsPlatforms.Count <= zoneNumber ? 0 : zoneNumber;
            m_meshPlatforms.material = m_materialsPlatforms[materialIndex];

            // Refresh the door selection
            List<int> zoneLevels = m_progressionService.GetZoneLevels(zoneNumber);
            int numDoors = m_doorViews.Count;
            int numLevels = zoneLevels.Count;
            // Doors are filled in order. With 20 doors and 12 zone levels, doors 0 to 11 are shown
            // with those levels and doors 12 to 19 are hidden. Levels beyond the door count get no
            // door.
            for (int index = 0; index < numDoors; ++index)
            {
                if(index < numLevels)
                {
                    m_doorViews[index].gameObject.SetActive(true);
                    m_doorViews[index].Refresh(zoneLevels[index], m_progressionService);
                }
                else
                {
                    m_doorViews[index].gameObject.SetActive(false);
                }
            }

            // Refresh the right elevator, the wolf pup count messaging is linked directly with opening the zone
            m_elevatorRight.Refresh(zoneNumber);
        }

        /// <summary>
        /// Uses the camera's current x as the target.
        /// </summary>
        public float GetCharacterIdlePosition()
        {
            return GetCharacterIdlePosition(m_cameraController.transform.position.x);
        }

        /// <summary>
        /// Scans the sorted positions and stops once the distance starts growing. On a tie the
        /// earlier, smaller position wins. For markers 0, 10 and 20, a target of 14 gives distances
        /// 14, 4 and 6 and returns 10; a target of 15 ties at 5 and also returns 10. With no
        /// markers it returns 0.
        /// </summary>
        public float GetCharacterIdlePosition(float targetX)
        {
            int numPositions = m_idleXPositions.Count;
            float closestPosition = 0.0f;
            float lastDifference = float.MaxValue;
            for (int index = 0; index < numPositions; ++index)
            {
                float difference = Mathf.Abs(targetX - m_idleXPositions[index]);
                if (lastDifference > difference)
                {
                    lastDifference = difference;
                    closestPosition = m_idleXPositions[index];
                }
                else if (difference > lastDifference)
                {
                    break;
                }
            }

            return closestPosition;
        }

        /// <summary>
        /// Returns the first door whose LevelNumber matches, including hidden doors. When none
        /// matches, it logs an error and returns null.
        /// </summary>
        public LevelDoorView GetDoorView(int targetLevel)
        {
            LevelDoorView levelDoorView = null;
            foreach (LevelDoorView view in m_doorViews)
            {
                if (view.LevelNumber == targetLevel)
                {
                    levelDoorView = view;
                    break;
                }
            }

            if (levelDoorView == null)
            {
                Debug.LogErrorFormat("Failed to find door view for level: {0}", targetLevel);
            }

            return levelDoorView;
        }

        /// <summary>
        /// Locks only the first matching door. A level with no door only logs an error.
        /// </summary>
        public void ForceLockRoom(int targetLevel)
        {
            bool foundLevel = false;
            foreach (LevelDoorView view in m_doorViews)
            {
                if (view.LevelNumber == targetLevel)
                {
                    view.SetUnlocked(false, m_progressionService, false);
                    foundLevel = true;
                    break;
                }
            }

            if (!foundLevel)
            {
                Debug.LogErrorFormat("Failed to find level door representing level '{0}' to force locked", targetLevel);
            }
        }
        #endregion Public methods
    }
}
