/*
 * Sets up and moves the level-select camera. Initialise places the camera at the origin point
 * raised by k_cameraYOffset and sizes the orthographic view. It then scales the background to
 * cover the view, hands the camera to a CameraPanComponent with horizontal bounds, and calls
 * Reset. The pan component drives normal scrolling, while MoveTo tweens the camera's x directly at
 * a fixed speed and GetFocusedDoorIndex maps the current x back to a door index.
 */
using System;
using CoreFramework;
using DG.Tweening;
using UnityEngine;

namespace Goth
{
    [RequireComponent(typeof(Camera))]
    public sealed class LevelSelectCameraController : MonoBehaviour
    {
        public const float k_initialDoorOffset = 3f;
        const float k_cameraMoveSpeed = 7f;
        const float k_cameraYOffset = 3.5f;
        const float k_levelSelectAreaWidth = 156f;
        const float k_cameraTargetDoorOffset = 1.5f;

        [SerializeField]
        SpriteRenderer m_backgroundSprite;

        LevelSelectView m_levelSelectView;
        Camera m_camera;
        CameraPanComponent m_cameraPan;
        Sequence m_sequence;

        readonly Vector2 k_desiredCameraDimensions = new Vector2(18f, 12f);

        public Camera Camera
        {
            get { return m_camera; }
        }

        public CameraPanComponent CameraPan
        {
            get { return m_cameraPan; }
        }

        void Awake()
        {
            m_camera = gameObject.GetComponentOrAssert<Camera>();
        }

        public void Initialise(LevelSelectView levelSelectView, CameraPanComponent cameraPan, Vector2 originPoint)
        {
            m_levelSelectView = levelSelectView;

            var localPosition = m_camera.transform.localPosition;
            localPosition.x = originPoint.x;
            localPosition.y = originPoint.y + k_cameraYOffset;
            m_camera.transform.localPosition = localPosition;

            m_camera.orthographicSize = ScreenUtils.GetMinOrthoSize(k_desiredCameraDimensions);

            SizeBackgroundImage();

            m_cameraPan = cameraPan;
            m_cameraPan.SetActive(true, m_camera);

            // Half the visible width in world units; the bounds keep the view inside the 156-unit
            // area. Example: an ortho size of 6 at aspect 1.5 gives 9, so the camera centre may
            // range from 9 to 147.
            var cameraHalfScreenWorldWidth = m_camera.orthographicSize * ScreenUtils.AspectRatio();
            m_cameraPan.SetHorizontalBounds(new RangeFloat(cameraHalfScreenWorldWidth, k_levelSelectAreaWidth - cameraHalfScreenWorldWidth));

            Reset();
        }

        public void Reset(int targetLevel = -1)
        {
            // Clears pan position and velocity first, so the optional drag toward a door always
            // starts from the same state.
            m_cameraPan.ResetToAxisRatio(0f, 0f);
            m_cameraPan.ResetVelocity();

            if (targetLevel != -1)
            {
                var doorView = m_levelSelectView.GetDoorView(targetLevel);
                if (doorView != null)
                {
                    // Example: a camera at x 9 and a door at x 20 give a target of 21.5 and a drag
                    // of -12.5. A level with no door view leaves the camera at the reset position.
                    var newCameraTargetX = doorView.transform.localPosition.x + k_cameraTargetDoorOffset;
                    var diffX = m_camera.transform.localPosition.x - newCameraTargetX;
                    m_cameraPan.ApplyDrag(new Vector2(diffX, 0f));
                }
            }
        }

        public int GetFocusedDoorIndex()
        {
            var x = transform.localPosition.x;
            // Example: x 21 gives (21 - 3) / 6 = 3, which rounds to 3, minus 1 gives index 2. The
            // result is clamped to 0..19.
            x = (x - k_initialDoorOffset) / 6f;

            var focusedDoorIndex = Mathf.RoundToInt(x) - 1;
            focusedDoorIndex = Mathf.Clamp(focusedDoorIndex, 0, 19);
            return focusedDoorIndex;
        }

        public void SetCameraPanActive(bool state)
        {
            m_cameraPan.SetActive(state);
        }

        public void MoveTo(float targetX, Action callback = null)
        {
            // Stopping the previous sequence lets a new MoveTo interrupt one already in progress.
            m_sequence.Stop(throwMissingReferenceException: false);
            m_sequence = DOTween.Sequence();

            var doorMoveDistance = Mathf.Abs(transform.localPosition.x - targetX);
            // Duration grows with distance at 7 units per second; for example, 14 units take 2
            // seconds.
            var moveTransitionDuration = doorMoveDistance / k_cameraMoveSpeed;
            Tween tween = transform.DOMoveX(targetX, moveTransitionDuration)
                .SetEase(Ease.InOutSine);
            m_sequence.Append(tween);
            m_sequence.AppendCallback(() =>
            {
                callback.SafeInvoke();
            });
            m_sequence.Play();
        }

        void SizeBackgroundImage()
        {
            // Uses the larger of the two scale ratios so the sprite covers the whole view,
            // cropping on the other axis. Example: an 18 by 12 view and a 9 by 12 sprite give
            // ratios 2 and 1, so the scale is 2.
            var height = m_camera.orthographicSize * 2.0f;
            var width = m_camera.aspect * height;
            var spriteSize = m_backgroundSprite.sprite.bounds.size;
            var ratio = new Vector2(width / spriteSize.x, height / spriteSize.y);
            var max = Mathf.Max(ratio.x, ratio.y);
            var newScale = new Vector2(max, max);
            m_backgroundSprite.transform.localScale = newScale;
        }
    }
}
