/*
 * HotelView keeps the hotel scene's floor views, roof, lobby and builders, and passes clicks from
 * rooms and the lobby up to the scene controller. Initialise must run first. It stores the
 * references, places the builders at the lobby, and subscribes to clicks on rooms of floors that
 * are already unlocked. Floors unlocked later are hooked up through AddNewUnlockedFloor.
 * RefreshBuilders reads the renovation state from the data service and either sends the builders
 * to the renovated room or sets them idle.
 */
using System.Collections.Generic;
using UnityEngine;
using ActionExtension = CoreFramework.ActionExtension;

namespace Goth
{
    public sealed class HotelView : MonoBehaviour
    {
        private HotelSceneController m_hotelController;
        private HotelLobbyView m_lobbyView;
        private HotelBuildersView m_builders;

        public List<HotelFloorView> m_floorViews { get; private set; }
        public GameObject m_roofObject { get; private set; }
        public HotelLobbyView LobbyView { get { return m_lobbyView; } }


        public void Initialise(HotelSceneController hotelController, List<HotelFloorView> floorViews, GameObject roofObject, HotelLobbyView lobbyView, 
            HotelBuildersView builders)
        {
            m_hotelController = hotelController;
            m_floorViews = floorViews;
            m_roofObject = roofObject;
            m_lobbyView = lobbyView;
            m_builders = builders;
            // The lobby view must already be assigned here, because the builders take their start
            // position from its BuildersPosition.
            m_builders.Initialise(m_lobbyView.BuildersPosition);

            foreach (HotelFloorView floorView in m_floorViews)
            {
                // Rooms on locked floors, and floors with a null room list, get no handler. Clicks
                // on them never reach the controller until AddNewUnlockedFloor subscribes them.
                if (floorView.m_data.m_state == HotelFloorData.State.Unlocked && floorView.m_roomViews != null)
                {
                    foreach (HotelRoomView roomView in floorView.m_roomViews)
                    {
                        roomView.OnRoomClicked += OnRoomClicked;
                    }
                }
            }

            m_lobbyView.OnLobbyClicked += OnLobbyClicked;
        }

        /// <summary>
        /// Unlike Initialise, this checks neither floor state nor a null m_roomViews, so the floor
        /// passed in needs a room list. Calling it twice for the same floor subscribes twice, and
        /// each click then calls TriggerRoomClicked twice.
        /// </summary>
        public void AddNewUnlockedFloor(HotelFloorView floorView)
        {
            foreach (HotelRoomView roomView in floorView.m_roomViews)
            {
                roomView.OnRoomClicked += OnRoomClicked;
            }
        }

        public void RefreshBuilders(HotelDataService dataService, bool initialising = false)
        {
            if (dataService.RenovationInProgress() == true)
            {
                Vector3 position = Vector3.zero;
                HotelRenovationData renovationData = dataService.HotelData.m_renovationData;
                // The builder position is the floor offset scaled by the floor index plus the
                // room's offset within the floor. For example, floor 2 contributes 2 ×
                // k_floorOffset before the room offset is added.
                position += HotelFactory.k_floorOffset * renovationData.m_floor;
                position += HotelFloorView.GetRoomOffset(renovationData.m_room);

                // Only the two side-decor targets move the builders, by k_sideDecorOffset left or
                // right along x. Every other target leaves them at the room position.
                switch (renovationData.m_renovationTarget)
                {
                    case HotelSceneController.RenovationTarget.DecorLeft:
                        position.x -= HotelBuildersView.k_sideDecorOffset;
                        break;
                    case HotelSceneController.RenovationTarget.DecorRight:
                        position.x += HotelBuildersView.k_sideDecorOffset;
                        break;
                }

                m_builders.TriggerBuilding(position, initialising);
            }
            else
            {
                m_builders.TriggerIdle();
            }
        }

        void OnRoomClicked(HotelRoomView roomView)
        {
            m_hotelController.TriggerRoomClicked(roomView);
        }

        void OnLobbyClicked()
        {
            m_hotelController.TriggerLobbyClicked();
        }
    }
}
