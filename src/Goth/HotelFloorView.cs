/*
 * Holds one floor's data, its 1-based number and its room views, all set once by HotelFactory
 * through Initialise. It also works out a room's horizontal offset from the room number and can
 * destroy the inspector-assigned objects that locked floor prefabs carry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public sealed class HotelFloorView : MonoBehaviour
    {
        #region Members

        public const float k_roomXOffset = 4.25f;

        /// <summary>
        /// Null until Initialise is called.
        /// </summary>
        public List<HotelRoomView> m_roomViews { get; private set; }
        public int m_floorNumber { get; private set; }
        public HotelFloorData m_data { get; private set; }

        [SerializeField] private GameObject[] m_lockedObjects;

        #endregion

        #region Public

        public void Initialise(HotelFloorData floorData, int floorNumber, List<HotelRoomView> roomViews)
        {
            m_data = floorData;
            m_floorNumber = floorNumber;
            m_roomViews = roomViews;
        }

        /// <summary>
        /// Odd numbers give −4.25 and even numbers +4.25, so room 5 sits left. In C# a negative odd
        /// number has remainder −1, which falls to the default case, logs an error and returns
        /// zero.
        /// </summary>
        public static Vector3 GetRoomOffset(int roomNumber)
        {
            Vector3 offsetPosition = Vector3.zero;
            switch (roomNumber % 2)
            {
                case 1:
                    offsetPosition.x = -k_roomXOffset;
                    break;
                case 0:
                    offsetPosition.x = k_roomXOffset;
                    break;
                default:
                    Debug.LogErrorFormat("Invalid room index '{0}'", roomNumber);
                    break;
            }

            return offsetPosition;
        }

        /// <summary>
        /// The array keeps its references after Destroy; an unassigned array is skipped.
        /// </summary>
        public void ClearLockedObjects()
        {
            if (m_lockedObjects != null)
            {
                foreach (var lockedObject in m_lockedObjects)
                {
                    Destroy(lockedObject);
                }
            }
        }
        #endregion
    }
}
