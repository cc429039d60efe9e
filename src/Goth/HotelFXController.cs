/*
 * Plays one-shot particle effects at hotel view positions: an item reveal on a room's decor slot
 * or across its whole paint area, and a floor-unlock burst plus a congratulations burst on a
 * floor. The particle systems are assigned in the inspector and are moved before each Play, so one
 * set of systems serves every room and floor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public sealed class HotelFXController : MonoBehaviour
    {
        #region Members

        /// <summary>
        /// The horizontal distance from a room's centre to its left and right decor slots.
        /// </summary>
        private const float k_offsetSideDecor = 2.2f;

        [SerializeField] private ParticleSystem m_particleFloorUnlock;
        [SerializeField] private ParticleSystem m_particleCongratulations;
        /// <summary>
        /// Paint reveals use indices 0, 1 and 2, so the list needs at least three entries; decor
        /// reveals only use index 0.
        /// </summary>
        [SerializeField] private List<ParticleSystem> m_particleItemReveal = new List<ParticleSystem>();

        #endregion

        #region Unitymethods

        private void Awake()
        {
        }

        #endregion

        #region Public

        /// <summary>
        /// The room's world position is written into localPosition, so the effect lands on the room
        /// only when the particle systems' parent sits at the origin with no rotation or scale.
        /// </summary>
        public void TriggerItemReveal(HotelRoomView focusedRoom, HotelSceneController.RenovationTarget renovationTarget)
        {
            Vector3 offsetPosition = new Vector3();

            //Room offset
            offsetPosition += focusedRoom.transform.position;

            switch (renovationTarget)
            {
                case HotelSceneController.RenovationTarget.DecorLeft:
                    offsetPosition.x -= k_offsetSideDecor;
                    m_particleItemReveal[0].transform.localPosition = offsetPosition;
                    m_particleItemReveal[0].Play();
                    break;
                case HotelSceneController.RenovationTarget.DecorMiddle:
                    m_particleItemReveal[0].transform.localPosition = offsetPosition;
                    m_particleItemReveal[0].Play();
                    break;
                case HotelSceneController.RenovationTarget.DecorRight:
                    offsetPosition.x += k_offsetSideDecor;
                    m_particleItemReveal[0].transform.localPosition = offsetPosition;
                    m_particleItemReveal[0].Play();
                    break;
                case HotelSceneController.RenovationTarget.Paint:
                    // Paint covers the whole room, so three bursts play at the left slot, the
                    // centre and the right slot.
                    m_particleItemReveal[0].transform.localPosition = offsetPosition + new Vector3(- k_offsetSideDecor, 0.0f, 0.0f);
                    m_particleItemReveal[1].transform.localPosition = offsetPosition;
                    m_particleItemReveal[2].transform.localPosition = offsetPosition + new Vector3(k_offsetSideDecor, 0.0f, 0.0f);
                    m_particleItemReveal[0].Play();
                    m_particleItemReveal[1].Play();
                    m_particleItemReveal[2].Play();
                    break;
                // RenovationTarget.None or any other value logs an error and plays nothing.
                default:
                    Debug.LogErrorFormat("Unexpected renovation target: {0}", renovationTarget);
                    break;
            }
        }

        /// <summary>
        /// Both systems share the floor's world position, written as localPosition on the same
        /// parent assumption as TriggerItemReveal.
        /// </summary>
        public void TriggerFloorReveal(HotelFloorView targetFloor)
        {
            Vector3 position = targetFloor.transform.position;

            m_particleFloorUnlock.transform.localPosition = position;
            m_particleFloorUnlock.Play();

            m_particleCongratulations.transform.localPosition = position;
            m_particleCongratulations.Play();
        }

        #endregion
    }
}
