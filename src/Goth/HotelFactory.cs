/*
 * Builds the hotel scene from HotelDataService data and extends it when a floor is bought. The
 * PreloadData coroutine must finish first: it loads the save or the defaults, then loads every
 * scene, UI and decor prefab asynchronously one at a time, and finally sets PreLoadedData.
 * CreateHotel then instantiates the lobby, backdrop, builders, clouds and bats, one floor per
 * HotelFloorData stacked k_floorOffset apart starting at floor 1, and the roof above them, and
 * wires up a HotelSceneController. PurchaseFloor unlocks the first locked floor and, when only one
 * locked floor is left, appends another and raises the roof.
 */
using System.Collections;
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using DG.Tweening;
using UnityEngine;

namespace Goth
{
    public sealed class HotelFactory : Factory
    {
        /// <summary>
        /// Set by PreloadData; CreateHotel, PurchaseFloor and CreateRoom read it afterwards.
        /// </summary>
        private HotelDataService m_dataService;
        private bool m_preLoadedData;
        /// <summary>
        /// Holds the renovation object present when CreateHotel ran. SetRenovating assigns a new
        /// object, so rooms built later by PurchaseFloor only see the renovation cached here.
        /// </summary>
        private HotelRenovationData m_renovationData;

        public const string k_decorPrefabBasePath = "Prefabs/Hotel/Decor/";

        private const int k_minNumberLockedFloors = 2;

        private const string k_prefabHotelLobby = "Prefabs/Hotel/HotelLobby";
        private const string k_prefabHotelFloor = "Prefabs/Hotel/HotelFloor";
        private const string k_prefabHotelFloorLocked = "Prefabs/Hotel/HotelFloorLocked";
        private const string k_prefabHotelRoom = "Prefabs/Hotel/HotelRoom";
        private const string k_prefabHotelRoof = "Prefabs/Hotel/HotelRoof";
        private const string k_prefabHotelBackground = "Prefabs/Hotel/HotelBackground";
        private const string k_prefabHotelMidground = "Prefabs/Hotel/HotelMidground";
        private const string k_prefabHotelBuilders = "Prefabs/Hotel/ZombieBuilders";
        private const string k_prefabHotelClouds = "Prefabs/Hotel/HotelClouds";
        private const string k_prefabHotelBats = "Prefabs/Hotel/HotelBats";

        /// <summary>
        /// The height of one floor; floor n sits at n × 5 on the y axis, and the roof sits one step
        /// above the top floor.
        /// </summary>
        public static readonly Vector3 k_floorOffset = new Vector3(0.0f, 5.0f, 0.0f);

        public bool PreLoadedData
        {
            get {return m_preLoadedData;}
        }

        #region Creation

        public HotelSceneController CreateHotel(LocalDirector localDirector, HotelUIController uiController, HotelFXController fxController, HotelCameraController cameraController)
        {
            if (!m_preLoadedData)
            {
                Debug.LogError("Hotel data has not been preloaded before creation");
            }

            // Cache renovation details if active
            m_renovationData = m_dataService.HotelData.m_renovationData;

            GameObject hotelObject = new GameObject("Hotel");
            HotelView hotelView = hotelObject.AddComponent<HotelView>();

            // Lobby
            GameObject lobbyObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabHotelLobby, hotelObject.transform);
            lobbyObject.name = "Lobby";
            HotelLobbyView hotelLobby = lobbyObject.GetComponentOrAssert<HotelLobbyView>();
            hotelLobby.Initialise(m_dataService.HotelData.m_floors.Count);

            // Background
            GameObject backgroundObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabHotelBackground, hotelObject.transform);
            backgroundObject.name = "Background";

            var cameraParallaxComponents = backgroundObject.GetComponentsInChildren<CameraParallax>();
            foreach (var cameraParallax in cameraParallaxComponents)
            {
                cameraParallax.Enable(cameraController.m_camera);
            }

            // Builders
            GameObject buildersObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabHotelBuilders);
            buildersObject.name = "Builders";
            HotelBuildersView hotelBuildersView = buildersObject.GetComponentOrAssert<HotelBuildersView>();

            // Hotel Clouds
            GameObject hotelCloudsObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabHotelClouds);
            hotelCloudsObject.name = "HotelClouds";
            int numFloors = m_dataService.HotelData.m_floors.Count;;
            // The clouds sit at the top floor's height; with 6 floors they are at y = 30.
            hotelCloudsObject.transform.localPosition = k_floorOffset * numFloors;

            // Hotel Bats
            GameObject hotelBatsObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabHotelBats);
            hotelBatsObject.name = "HotelBats";
            var hotelBatsController = hotelBatsObject.GetComponentOrAssert<HotelBatsController>();
            hotelBatsController.Initialise(cameraController);

            // Midground
            GameObject midgroundObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabHotelMidground, hotelObject.transform);
            midgroundObject.name = "Midground";

            cameraParallaxComponents = midgroundObject.GetComponentsInChildren<CameraParallax>();
            foreach (var cameraParallax in cameraParallaxComponents)
            {
                cameraParallax.Enable(cameraController.m_camera);
            }

            // Floors & rooms
            List<HotelFloorView> floorViews = new List<HotelFloorView>();
            // The pre-increment makes floor numbers 1-based: the first floor is 1, at y = 5.
            int floorNumber = 0;
            foreach (HotelFloorData floorData in m_dataService.HotelData.m_floors)
            {
                floorViews.Add(CreateFloor(localDirector, floorData, hotelObject.transform, ++floorNumber));
            }

            // Roof
            GameObject roofObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabHotelRoof, hotelObject.transform);
            roofObject.name = "Roof";
            // After the loop floorNumber equals the floor count, so the pre-increment puts the
            // roof one step higher; with 6 floors it sits at y = 35.
            roofObject.transform.localPosition = k_floorOffset * (++floorNumber);

            HotelSceneController hotelSceneController =
                new HotelSceneController(localDirector, hotelView, uiController, cameraController, fxController);
            hotelView.Initialise(hotelSceneController, floorViews, roofObject, hotelLobby, hotelBuildersView);

            return hotelSceneController;
        }

        #endregion

        #region Loading

        /// <summary>
        /// A coroutine that has to be run to completion before CreateHotel. Calling it again logs
        /// an error but still reloads everything.
        /// </summary>
        public IEnumerator PreloadData(HotelDataService dataService)
        {
            if (m_preLoadedData)
            {
                Debug.LogError("Hotel data has already been loaded");
            }

            m_dataService = dataService;

            // A false result only means there was no save file, so the starting data from
            // Resources is used instead.
            bool result = m_dataService.Load();
            if (!result)
            {
                m_dataService.LoadDefaultData();
            }

            List<string> prefabsToLoad = new List<string>
            {
                k_prefabHotelLobby,
                k_prefabHotelFloor,
                k_prefabHotelFloorLocked,
                k_prefabHotelRoom,
                k_prefabHotelRoof,
                k_prefabHotelBackground,
                k_prefabHotelMidground,
                k_prefabHotelBuilders,
                k_prefabHotelClouds,
                k_prefabHotelBats,
                "Prefabs/UI/Hotel/HotelRoomUI",
                "Prefabs/UI/Hotel/RoomDecorCatalogUI",
                "Prefabs/UI/Hotel/RoomPaintCatalogUI",
                "Prefabs/UI/Hotel/BuyNewFloorUI",
                "Prefabs/Hotel/RoomVignette",
                "Prefabs/Dialogs/RushRenovationDialog",
                "Prefabs/UI/Hotel/RoomItemSelectionCanvas",
                "Prefabs/UI/Hotel/RenovationProgressUI",
            };
            // Adds one path per decor entry, which requires
            // HotelDataService.OnCompleteInitialisation to have built the decor table already.
            prefabsToLoad.AddRange(m_dataService.DecorDataTable.GetAllPrefabPaths());

            ResourceRequest loadRequest = null;
            // Each request is awaited before the next one starts. The loaded assets are not stored
            // here; later instantiation loads them again by path.
            foreach (string prefabPath in prefabsToLoad)
            {
                loadRequest = Resources.LoadAsync(prefabPath);
                yield return new WaitUntil(() => {return loadRequest.isDone;});
            }

            m_preLoadedData = true;
        }

        #endregion

        /// <summary>
        /// Picks the first locked floor in m_floorViews order and changes its data state and view.
        /// Nothing happens beyond an error log if no floor is locked.
        /// </summary>
        public void PurchaseFloor(LocalDirector localDirector, HotelView hotelView)
        {
            HotelFloorView floorToPurchase = null;
            foreach (HotelFloorView floorView in hotelView.m_floorViews)
            {
                if (floorView.m_data.m_state == HotelFloorData.State.Locked)
                {
                    floorToPurchase = floorView;
                    break;
                }
            }

            if (floorToPurchase == null)
            {
                Debug.LogError("Failed to find a locked floor to purchase");
                return;
            }

            // Update the data
            floorToPurchase.m_data.m_state = HotelFloorData.State.Unlocked;

            // Update the view
            hotelView.AddNewUnlockedFloor(floorToPurchase);

            // Check whether to create a new floor at the end now that we have limited the number of locked floors
            if (m_dataService.GetNumLockedFloors() == 1)
            {
                // Only one locked floor left, push the roof up and add another to acquire
                int previousNumberOfFloors = m_dataService.GetNumFloors();
                // For example, with 6 floors before the purchase, the new locked floor becomes
                // floor 7 at y = 35 and the roof moves to 8 × 5 = 40.
                HotelFloorData newFloorData = HotelDataService.GetDefaultLockedFloorData();

                // Append the data
                m_dataService.HotelData.m_floors.Add(newFloorData);

                // Append the view
                HotelFloorView newFloorView = CreateFloor(localDirector, newFloorData, hotelView.transform, previousNumberOfFloors + 1);
                hotelView.m_floorViews.Add(newFloorView);

                hotelView.m_roofObject.transform.localPosition = k_floorOffset * (previousNumberOfFloors + 2);
            }
        }

        /// <summary>
        /// Both branches name the floor, place it at floorNumber × 5 and initialise it the same
        /// way; they differ only in the prefab used and in where the room data comes from.
        /// </summary>
        private HotelFloorView CreateFloor(LocalDirector localDirector, HotelFloorData floorData, Transform floorContainer, int floorNumber)
        {
            GameObject floorObject = null;
            HotelFloorView floorView = null;

            if (floorData.m_state == HotelFloorData.State.Locked)
            {
                floorObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabHotelFloorLocked, floorContainer);
                floorObject.name = "Floor_" + floorNumber;
                floorObject.transform.localPosition = k_floorOffset * floorNumber;
                floorView = floorObject.GetComponentOrAssert<HotelFloorView>();

                // Locked floors always get two fresh default rooms numbered 2n − 1 and 2n (floor 3
                // gets rooms 5 and 6), replacing any rooms already stored on the data.
                floorData.m_rooms = new List<HotelRoomData>
                {
                    HotelRoomData.GetDefaultRoomData(floorNumber * 2 - 1),
                    HotelRoomData.GetDefaultRoomData(floorNumber * 2)
                };

                List<HotelRoomView> roomViews = new List<HotelRoomView>();
                int roomCounter = 0;
                foreach (HotelRoomData roomData in floorData.m_rooms)
                {
                    // roomCounter tracks the foreach position, so this passes the same room as
                    // roomData.
                    roomViews.Add(CreateRoom(localDirector, floorData.m_rooms[roomCounter], floorView, floorNumber,
                        floorData.m_rooms[roomCounter].m_roomNumber));
                    ++roomCounter;
                }
                floorView.Initialise(floorData, floorNumber, roomViews);
            }
            else
            {
                floorObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabHotelFloor, floorContainer);
                floorObject.name = "Floor_" + floorNumber;
                floorObject.transform.localPosition = k_floorOffset * floorNumber;
                floorView = floorObject.GetComponentOrAssert<HotelFloorView>();

                List<HotelRoomView> roomViews = new List<HotelRoomView>();
                int roomCounter = 0;
                // Unlocked floors build their views from the saved rooms, however many the data
                // holds.
                foreach (HotelRoomData roomData in floorData.m_rooms)
                {
                    roomViews.Add(CreateRoom(localDirector, floorData.m_rooms[roomCounter], floorView, floorNumber,
                        floorData.m_rooms[roomCounter].m_roomNumber));
                    ++roomCounter;
                }

                floorView.Initialise(floorData, floorNumber, roomViews);
            }

            return floorView;
        }

        /// <summary>
        /// GetRoomOffset puts odd room numbers on the left and even ones on the right of the floor.
        /// </summary>
        private HotelRoomView CreateRoom(LocalDirector localDirector, HotelRoomData roomData, HotelFloorView floorView, int floorNumber, int roomNumber)
        {
            GameObject roomObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabHotelRoom, floorView.transform);
            roomObject.name = "Room_" + roomNumber;
            roomObject.transform.localPosition = HotelFloorView.GetRoomOffset(roomNumber);

            HotelRoomView roomView = roomObject.GetComponentOrAssert<HotelRoomView>();

            string prefabPath;
            HotelSceneController.RenovationTarget renovationTarget = HotelSceneController.RenovationTarget.None;
            // A room matches the cached renovation only when both its floor number and its room
            // number agree; only then is a slot left out.
            if (m_renovationData != null && m_renovationData.m_floor == floorNumber &&
                m_renovationData.m_room == roomNumber)
            {
                renovationTarget = m_renovationData.m_renovationTarget;
            }

            // Left
            GameObject leftObject = null;
            // The slot under renovation gets no object, so null is passed for it to
            // roomView.Initialise.
            if (renovationTarget != HotelSceneController.RenovationTarget.DecorLeft)
            {
                prefabPath = k_decorPrefabBasePath + m_dataService.GetDecorPrefabName(roomData.m_decorLeft);
                leftObject = ResourceUtils.LoadAndInstantiateGameObject(prefabPath, roomView.transform);
            }

            // Middle
            GameObject middleObject = null;
            if (renovationTarget != HotelSceneController.RenovationTarget.DecorMiddle)
            {
                prefabPath = k_decorPrefabBasePath + m_dataService.GetDecorPrefabName(roomData.m_decorMiddle);
                middleObject = ResourceUtils.LoadAndInstantiateGameObject(prefabPath, roomView.transform);
                // The middle piece is pinned to the room origin, while the left piece keeps its
                // prefab position.
                middleObject.transform.localPosition = Vector3.zero;
            }

            // Right
            GameObject rightObject = null;
            if (renovationTarget != HotelSceneController.RenovationTarget.DecorRight)
            {
                prefabPath = k_decorPrefabBasePath + m_dataService.GetDecorPrefabName(roomData.m_decorRight);
                rightObject = ResourceUtils.LoadAndInstantiateGameObject(prefabPath, roomView.transform);
                // The right slot mirrors its prefab with a negative x scale.
                rightObject.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
            }

            roomView.Initialise(localDirector, floorNumber, roomNumber, floorView, roomData, leftObject, middleObject, rightObject);

            return roomView;
        }
    }
}
