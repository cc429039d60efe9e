/*
 * Displays one hotel room in Unity: a number label, two tinted sprites, and up to three decoration
 * objects parented to this transform. Initialise must run before the other methods, because it
 * stores the room data and decor objects they read or destroy. Colours are looked up from
 * HotelDataService using the room data's background ID. UpdatePaint only changes that ID, so
 * SetPaintColours has to be called separately to show the new paint. A click logs a UI analytics
 * event and then raises OnRoomClicked.
 */
using CoreFramework;
using CoreFramework.Json;
using TMPro;
using UnityEngine;

namespace Goth
{
	public sealed class HotelRoomView : MonoBehaviour
	{
		public delegate void RoomClickedDelegate(HotelRoomView roomView);

		public event RoomClickedDelegate OnRoomClicked;

		[SerializeField] private SpriteRenderer m_backgroundSprite;
		[SerializeField] private SpriteRenderer m_gradientSprite;
		[SerializeField] private TextMeshProUGUI m_textRoomNumber;

		private GameObject m_decorObjectLeft;
		private GameObject m_decorObjectMiddle;
		private GameObject m_decorObjectRight;

		public int m_roomNumber { get; private set; }
		public HotelFloorView m_floorView { get; private set; }
		public HotelRoomData m_roomData { get; private set; }

		private void Awake()
		{
			// If the language service returns no font, the label keeps the font set on the prefab.
			TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

			if (cyrillicFont != null)
			{
				m_textRoomNumber.font = cyrillicFont;
			}
		}

		public void Initialise(LocalDirector localDirector, int floorNumber, int roomNumber, HotelFloorView floorView, HotelRoomData roomData, GameObject decorObjectLeft, GameObject decorObjectMiddle, GameObject decorObjectRight)
		{
			m_roomNumber = roomNumber;
			m_floorView = floorView;
			m_roomData = roomData;
			m_decorObjectLeft = decorObjectLeft;
			m_decorObjectMiddle = decorObjectMiddle;
			m_decorObjectRight = decorObjectRight;

			HotelDataService hotelService = GlobalDirector.Service<HotelDataService>();
			m_textRoomNumber.text = m_roomNumber.ToString();

			// The primary colour tints the background sprite and the secondary colour tints the
			// gradient sprite.
			hotelService.GetRoomColours(roomData.m_backgroundID, out var primaryColour, out var secondaryColour);
			SetPaintColours(primaryColour, secondaryColour);
		}

		public void TriggerRoomClicked()
		{
			AnalyticsService analyticsService = GlobalDirector.Service<AnalyticsService>();
			analyticsService.LogParameter("missionID", "NA");
			analyticsService.LogParameter("missionName", GetMissionName());
			analyticsService.LogParameter("missionType", "regular");
			analyticsService.LogParameter("UIAction", "click");

			string uiName = "zoomIn";
			analyticsService.LogParameter("UIName", uiName);

			// The interpolation yields "hotel_zoomIn".
			string uiLocation = $"{"hotel"}_{uiName}";
			analyticsService.LogParameter("UILocation", uiLocation);

			analyticsService.LogParameter("UIType", "button");
			analyticsService.LogEvent("uiInteraction", null, false);

			// With no subscribers, a click only records analytics.
			if (OnRoomClicked != null)
			{
				OnRoomClicked(this);
			}
		}

		public void UpdateDecoration(HotelSceneController.RenovationTarget renovationTarget, string newDecorPrefabPath)
		{
			// Each case destroys the current object before instantiating the new prefab under this
			// room, so only one object exists per slot. Targets other than the three decor slots
			// change nothing.
			switch (renovationTarget)
			{
				case HotelSceneController.RenovationTarget.DecorLeft:
					Destroy(m_decorObjectLeft);
					m_decorObjectLeft = ResourceUtils.LoadAndInstantiateGameObject(newDecorPrefabPath, transform);

					break;

				case HotelSceneController.RenovationTarget.DecorMiddle:
					Destroy(m_decorObjectMiddle);
					m_decorObjectMiddle = ResourceUtils.LoadAndInstantiateGameObject(newDecorPrefabPath, transform);
					// The middle decor is moved to the room's local origin, while the left decor
					// keeps the prefab's own position.
					m_decorObjectMiddle.transform.localPosition = Vector3.zero;

					break;

				case HotelSceneController.RenovationTarget.DecorRight:
					Destroy(m_decorObjectRight);
					m_decorObjectRight = ResourceUtils.LoadAndInstantiateGameObject(newDecorPrefabPath, transform);
					// The negative X scale mirrors the right decor horizontally.
					m_decorObjectRight.transform.localScale = new Vector3(-1, 1, 1);

					break;
			}
		}

		public void ClearDecoration(HotelSceneController.RenovationTarget renovationTarget)
		{
			switch (renovationTarget)
			{
				case HotelSceneController.RenovationTarget.DecorLeft:
					// The fields are not cleared here, so they keep referring to destroyed objects
					// until UpdateDecoration replaces them.
					Destroy(m_decorObjectLeft);

					break;

				case HotelSceneController.RenovationTarget.DecorMiddle:
					Destroy(m_decorObjectMiddle);

					break;

				case HotelSceneController.RenovationTarget.DecorRight:
					Destroy(m_decorObjectRight);

					break;
			}
		}

		public void UpdatePaint(int paintID)
		{
			// Only the stored ID changes here, and the sprites keep their old colours.
			m_roomData.m_backgroundID = paintID;
		}

		public void SetPaintColours(Color targetColour, Color targetSecondaryColour)
		{
			m_backgroundSprite.color = targetColour;
			m_gradientSprite.color = targetSecondaryColour;
		}

		private string GetMissionName()
		{
			// A room number of -1 gives "hotelRenovation", and room 12 gives "hotelRoom12".
			return m_roomNumber != -1 ? "hotelRoom" + m_roomNumber.ToString() : "hotelRenovation";
		}
	}
}
