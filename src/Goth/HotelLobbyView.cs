/*
 * Drives the lobby at the base of the hotel. For every floor beyond five, it stacks randomly
 * chosen segments on the left and right towers and raises their roofs. It also toggles ambient
 * particles, exposes the builders and focus positions, and raises OnLobbyClicked from a button
 * callback.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class HotelLobbyView : MonoBehaviour
    {
        #region Members

        /// <summary>
        /// The floor count the lobby art covers without extra tower segments.
        /// </summary>
        private const int k_baseNumFloors = 5;

        /// <summary>
        /// Matches the 5-unit y step of HotelFactory.k_floorOffset, so the towers grow in step with
        /// the floors.
        /// </summary>
        private const float k_heightHotelFloor = 5.0f;
        private const float k_heightTowerSegmentLeft = 4.36f;
        private const float k_heightTowerSegmentRight = 3.487f;

        [SerializeField] private Transform m_containerBuilders;
        [SerializeField] private Transform m_lobbyFocusPosition;

        [Space(5), Header("LeftTower"), SerializeField]
        private GameObject m_objectLeftTowerRoof;
        [SerializeField] private Transform m_containerLeftTower;
        [SerializeField] private GameObject m_objectLeftTowerTop;

        [Space(5), Header("RightTower"), SerializeField]
        private GameObject m_objectRightTowerRoof;
        [SerializeField] private Transform m_containerRightTower;
        [SerializeField] private GameObject m_objectRightTowerTop;

        /// <summary>
        /// Cached in Awake and not refreshed, unlike LobbyFocusPosition, which reads its transform
        /// each time.
        /// </summary>
        private Vector3 m_buildersPosition;

        [SerializeField] private List<ParticleSystem> m_particlesAmbient = new List<ParticleSystem>();
        [SerializeField] private List<GameObject> m_objectsLeftTowerSegments = new List<GameObject>();
        [SerializeField] private List<GameObject> m_objectsRightTowerSegments = new List<GameObject>();

        #endregion

        #region Delegates

        public event Action OnLobbyClicked;

        #endregion

        #region Properties

        public Vector3 BuildersPosition
        {
            get { return m_buildersPosition; }
        }

        public Vector3 LobbyFocusPosition
        {
            get { return m_lobbyFocusPosition.transform.position; }
        }

        #endregion

        #region Unity methods

        private void Awake()
        {
            m_buildersPosition = m_containerBuilders.transform.position;
        }

        #endregion

        #region External

        /// <summary>
        /// For example, 8 floors give 3 extra floors and 15 units to build: the left tower gets
        /// floor(15 / 4.36) = 3 segments and the right gets floor(15 / 3.487) = 4. Rounding down
        /// can leave a tower up to one segment short. Five floors or fewer changes nothing.
        /// </summary>
        public void Initialise(int numFloors)
        {
            int extraFloors = numFloors - k_baseNumFloors;
            if (extraFloors > 0)
            {
                // Build up towers
                float heightToBuild = extraFloors * k_heightHotelFloor;

                int numSegmentsLeft = Mathf.FloorToInt(heightToBuild / k_heightTowerSegmentLeft);
                int numSegmentsRight = Mathf.FloorToInt(heightToBuild / k_heightTowerSegmentRight);

                GameObject towerSegment = null;

                Vector3 location = Vector3.zero;
                for (int i = 0; i < numSegmentsLeft; ++i)
                {
                    // Each segment is a random pick from the list, placed (i + 1) segment heights
                    // above the top marker, so the first segment sits one height above it.
                    towerSegment = Instantiate(m_objectsLeftTowerSegments.GetRandom(), m_containerLeftTower);
                    location = m_objectLeftTowerTop.transform.localPosition;
                    location.y += (i + 1) * k_heightTowerSegmentLeft;
                    towerSegment.transform.localPosition = location;

                }
                // The roof is raised by exactly the stacked height, 3 × 4.36 = 13.08 in the
                // example. The offset is added to the roof's current position.
                location = m_objectLeftTowerRoof.transform.localPosition;
                location.y += numSegmentsLeft * k_heightTowerSegmentLeft;
                m_objectLeftTowerRoof.transform.localPosition = location;

                for (int i = 0; i < numSegmentsRight; ++i)
                {
                    towerSegment = Instantiate(m_objectsRightTowerSegments.GetRandom(), m_containerRightTower);
                    location = m_objectRightTowerTop.transform.localPosition;
                    location.y += (i + 1) * k_heightTowerSegmentRight;
                    towerSegment.transform.localPosition = location;

                }
                location = m_objectRightTowerRoof.transform.localPosition;
                location.y += numSegmentsRight * k_heightTowerSegmentRight;
                m_objectRightTowerRoof.transform.localPosition = location;

            }
        }

        /// <summary>
        /// Applies to every listed system, starting or stopping each one.
        /// </summary>
        public void SetAmbientParticlesState(bool active)
        {
            foreach (var ambientParticle in m_particlesAmbient)
            {
                if (active)
                {
                    ambientParticle.Play();
                }
                else
                {
                    ambientParticle.Stop();
                }
            }
        }

        #endregion

        #region ButtonCallback

        public void TriggerLobbyClicked()
        {
            OnLobbyClicked.SafeInvoke();
        }

        #endregion
    }
}
