/*
 * Shows markers over the focused room for the slot being edited: left, middle or right decor, or
 * paint. Awake and Reset hide all four. Highlight moves the view to the room and switches on one
 * marker.
 */
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Monobehaviour for the highlight sprite above each room during item selection
    /// </summary>
    public sealed class RoomItemSelectionView : MonoBehaviour
    {
        [SerializeField] private GameObject m_objectHighlightLeft;
        [SerializeField] private GameObject m_objectHighlightMiddle;
        [SerializeField] private GameObject m_objectHighlightRight;
        [SerializeField] private GameObject m_objectHighlightPaint;

        private void Awake()
        {
            Reset();
        }

        public void Reset()
        {
            m_objectHighlightLeft.SetActive(false);
            m_objectHighlightMiddle.SetActive(false);
            m_objectHighlightRight.SetActive(false);
            m_objectHighlightPaint.SetActive(false);
        }

        /// <summary>
        /// The room's world position is written to this object's local position. Only the matching
        /// marker is switched on, so earlier markers stay lit until Reset; an unlisted target logs
        /// an error and lights nothing.
        /// </summary>
        public void Highlight(HotelRoomView focusedRoom, HotelSceneController.RenovationTarget renovationTarget)
        {
            transform.localPosition = focusedRoom.transform.position;

            switch (renovationTarget)
            {
                case HotelSceneController.RenovationTarget.DecorLeft:
                    m_objectHighlightLeft.SetActive(true);
                    break;

                case HotelSceneController.RenovationTarget.DecorMiddle:
                    m_objectHighlightMiddle.SetActive(true);
                    break;

                case HotelSceneController.RenovationTarget.DecorRight:
                    m_objectHighlightRight.SetActive(true);
                    break;

                case HotelSceneController.RenovationTarget.Paint:
                    m_objectHighlightPaint.SetActive(true);
                    break;

                default:
                    Debug.LogErrorFormat("Unexpected renovation target: {0}", renovationTarget);
                    break;
            }
        }
    }
}
