/*
 * Controls the orthographic hotel camera. At startup it fits the camera size to a fixed width and
 * scales the background to cover the view. It limits vertical panning by floor count and tweens
 * between hotel, floor, room and lobby focus. Each focus method stops the running DOTween
 * sequence, then tweens position and ortho size in parallel over the same duration; m_moving stays
 * true until the sequence's end callback. Two tutorial coroutines reset panning, wait for the
 * scene to be idle, focus on a first floor or room, and wait for the move to finish before
 * invoking their callback.
 */
namespace Goth
{
	using CoreFramework;
	using DG.Tweening;
	using System;
	using System.Collections;
	using UnityEngine;

    [RequireComponent(typeof(Camera))]
    public sealed class HotelCameraController : MonoBehaviour
    {
        public const float k_cameraFocusDuration = 0.8f;

        const float k_desiredFrustrumWidth = 32;

        /// <summary>
        /// The vertical world range seen with no extra floors; SetBounds extends its top for each
        /// floor.
        /// </summary>
        readonly RangeFloat k_cameraBasePhysicalYView = new RangeFloat(-9f, 11f);
        readonly Vector2 k_lobbyPhysicalSize = new Vector2(17f, 9f);
        readonly Vector2 k_roomPhysicalSize = new Vector2(8f, 4.85f);
        readonly Vector2 k_floorPhysicalSize = new Vector2(18.5f, 5f);

        [SerializeField]
        CameraPanComponent m_cameraPan;

        [SerializeField]
        SpriteRenderer m_backgroundSprite;

        /// <summary>
        /// Target ortho sizes for each focus mode, all computed once in Awake.
        /// </summary>
        float m_defaultOrthoSize;
        float m_focusedLobbyOrthoSize;
        float m_focusedRoomOrthoSize;
		float m_focusedFloorOrthoSize;

		GothSceneService m_sceneService;
		NotificationService m_notificationService;
		bool m_moving;
        Sequence m_sequence;

        public Camera m_camera { get; private set; }

        void Awake()
		{
            m_sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;
			m_notificationService = GlobalDirector.Service<NotificationService>();
			m_camera = gameObject.GetComponentOrAssert<Camera>();

            // Set both focused and default states to base stackoverflow.com/questions/18152510/how-to-keep-camera-orthographic-size-the-same-when-screen-size-changes-unity/18153126
            float ratio = ScreenUtils.AspectRatio();
            // Ortho size is half the view height, and the desired width divided by the aspect
            // ratio gives the height; e.g. a 16:9 screen gives 32 / 1.778 / 2 = 9.
            m_camera.orthographicSize = k_desiredFrustrumWidth / ratio / 2;
            m_defaultOrthoSize = m_camera.orthographicSize;
            m_focusedLobbyOrthoSize = ScreenUtils.GetMinOrthoSize(k_lobbyPhysicalSize);
            m_focusedRoomOrthoSize = ScreenUtils.GetMinOrthoSize(k_roomPhysicalSize);
            m_focusedFloorOrthoSize = ScreenUtils.GetMinOrthoSize(k_floorPhysicalSize);

            // background scaling
            Vector3 backgroundSize = m_backgroundSprite.bounds.size;
            Vector2 scales = Vector2.zero;
            // Each axis is scaled so the sprite spans the view width (height times aspect) or the
            // view height. Taking the larger scale keeps the background covering the screen on
            // both axes.
            scales.x = m_defaultOrthoSize * 2f * ratio / backgroundSize.x;
            scales.y = m_defaultOrthoSize * 2f / backgroundSize.y;
            float finalScale = Mathf.Max(scales.x, scales.y);
            m_backgroundSprite.transform.localScale = new Vector3(finalScale, finalScale, 1f);
        }

        public void SetBounds(int numFloors)
		{
            RangeFloat bounds = new RangeFloat(k_cameraBasePhysicalYView);
            bounds.Upper += HotelFactory.k_floorOffset.y * numFloors;
            // Shrinking the range by the ortho size at both ends keeps the camera centre where the
            // visible edges stay inside the bounds. E.g. base -9..11, one floor with an offset y
            // of 5 and ortho 9 give 0..7.
            bounds.Lower += m_camera.orthographicSize;
            bounds.Upper -= m_camera.orthographicSize;
            m_cameraPan.SetVerticalBounds(bounds);
        }

        public void FocusOnRoom(HotelRoomView targetRoomView, System.Action callback = null, float duration = k_cameraFocusDuration)
        {
            m_moving = true;

            Vector3 position = targetRoomView.transform.position;
            // Keeps the camera's own depth, so only x and y move toward the room.
            position.z = transform.position.z;

            // Halts any focus sequence still in progress before a new one replaces it, so only one
            // sequence drives the camera.
            m_sequence.Stop(false);
            m_sequence = DOTween.Sequence();

            var moveTransform = transform.DOMove(position, duration).SetEase(Ease.OutCubic);
            var setOrtho = DOTween.To(() => { return m_camera.orthographicSize; }, (x) => { m_camera.orthographicSize = x; }, m_focusedRoomOrthoSize, duration);

            // Both tweens are inserted at time 0 and run in parallel. The callback is appended
            // after them, so it fires once both have finished.
            m_sequence.Insert(0, moveTransform);
            m_sequence.Insert(0, setOrtho);
            m_sequence.AppendCallback(() =>
            {
                m_moving = false;
                callback.SafeInvoke();
            });
        }

		public void FocusOnHotel(bool wasFocusedOnLobby = false, Action callback = null)
		{
			m_moving = true;

			Vector3 position;
			if (wasFocusedOnLobby)
			{
				// focusing from the lobby, go to canonical vertical center
				position = m_cameraPan.GetPositionOnAxis(0f, 0f);
			}
			else
			{
				position = transform.position;
			}
            // x is forced to 0 in both branches, which recentres the hotel horizontally at the
            // chosen height.
            position.x = 0;

			m_sequence.Stop(false);
			m_sequence = DOTween.Sequence();

			var tween = transform.DOMove(position, k_cameraFocusDuration).SetEase(Ease.OutCubic);
			var setOrtho = DOTween.To(() => { return m_camera.orthographicSize; }, (x) => { m_camera.orthographicSize = x; }, m_defaultOrthoSize, k_cameraFocusDuration);

			m_sequence.Insert(0, tween);
			m_sequence.Insert(0, setOrtho);
			m_sequence.AppendCallback(() =>
			{
				m_moving = false;
				callback.SafeInvoke();
            });
        }

		public void FocusOnFloor(HotelFloorView targetFloor, float duration = k_cameraFocusDuration)
		{
			m_moving = true;

			Vector3 position = targetFloor.transform.position;
            position.z = transform.position.z;

			m_sequence.Stop(false);
			m_sequence = DOTween.Sequence();

			var moveTransform = transform.DOMove(position, duration).SetEase(Ease.OutCubic);
			var setOrtho = DOTween.To(() => { return m_camera.orthographicSize; }, (x) => { m_camera.orthographicSize = x; }, m_focusedFloorOrthoSize, duration);

			m_sequence.Insert(0, moveTransform);
			m_sequence.Insert(0, setOrtho);
			// Unlike FocusOnRoom and FocusOnHotel, this takes no callback; callers poll m_moving
			// instead, as IntroCeremonyTutorialOne does.
			m_sequence.AppendCallback(() => { m_moving = false; });
		}

        public void FocusOnLobby(HotelLobbyView lobbyView)
		{
			m_moving = true;
            
			Vector3 position = lobbyView.LobbyFocusPosition;
			position.z = transform.position.z;

			m_sequence.Stop(false);
			m_sequence = DOTween.Sequence();

			var moveTransform = transform.DOMove(position, k_cameraFocusDuration).SetEase(Ease.OutCubic);
			var setOrtho = DOTween.To(() => { return m_camera.orthographicSize; }, (x) => { m_camera.orthographicSize = x; }, m_focusedLobbyOrthoSize, k_cameraFocusDuration);

			m_sequence.Insert(0, moveTransform);
			m_sequence.Insert(0, setOrtho);
			m_sequence.AppendCallback(() => { m_moving = false; });
		}

        public bool IsMoving()
        {
            return m_moving;
        }

		public void SetCameraPanActive(bool state)
		{
			m_cameraPan.SetActive(state);
        }

        public void TriggerIntroTutorialOne(HotelFloorView firstFloor, System.Action callback = null)
		{
            StartCoroutine(IntroCeremonyTutorialOne(firstFloor, callback));
        }

        public void TriggerIntroTutorialBase(int tutorialID, HotelRoomView firstRoom, System.Action callback = null)
		{
            StartCoroutine(IntroCeremonyTutorialBase(tutorialID, firstRoom, callback));
        }

		IEnumerator IntroCeremonyTutorialOne(HotelFloorView firstFloor, System.Action callback = null)
		{
            // Resets the pan position, then waits for the scene service to report Idle.
            m_cameraPan.ResetToAxisRatio(0, 1);
            yield return new WaitUntil(() => m_sceneService.CurrentState == SceneService.State.Idle);

            yield return new WaitForSeconds(0.5f);

			// A 5-second floor focus gives a slow reveal, and its completion is detected through
			// m_moving.
			FocusOnFloor(firstFloor, 5f);

			yield return new WaitUntil(() => !m_moving);

            yield return new WaitForSeconds(0.2f);

            callback.SafeInvoke();
            
            m_notificationService.PostNotification(GothNotifications.k_tutorialHotelIntroCompleted);
        }

        IEnumerator IntroCeremonyTutorialBase(int tutorialID, HotelRoomView firstRoom, System.Action callback = null)
        {
            m_cameraPan.ResetToAxisRatio(0, 1);
            yield return new WaitUntil(() => m_sceneService.CurrentState == SceneService.State.Idle);

            yield return new WaitForSeconds(0.5f);

            FocusOnRoom(firstRoom, duration: 2f);

            // The highlight notification is posted 1.2 s into the 2 s room focus, before the move
            // completes.
            yield return new WaitForSeconds(1.2f);

            m_notificationService.PostNotification(GothNotifications.k_tutorialHighlightHotelRoomOne);

            yield return new WaitUntil(() => !m_moving);

            yield return new WaitForSeconds(0.2f);

            callback.SafeInvoke();

            // Tells the tutorial service that this step may continue once the camera has settled.
            GlobalDirector.Service<TutorialService>().SetReadyToContinueTutorial(tutorialID, true);
        }
	}
}
