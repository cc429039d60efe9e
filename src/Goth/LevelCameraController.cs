/*
 * Drives the level camera. It follows the player with a look-ahead in the facing direction, pulls
 * towards weighted focus points, and keeps the view inside both a window around the player and the
 * level bounds. Awake derives a vertical offset from the screen's aspect ratio. Initialise then
 * picks the target, snaps to it, subscribes to kill and shake notifications, sizes the view to a
 * fixed world width and loads a zone background. LateUpdate follows only while a target is set, so
 * a player death or a FocusOnPosition glide halts following until SetCharacterTarget runs again.
 */
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace Goth
{
    public sealed class LevelCameraController : MonoBehaviour
    {
        #region Constants

        private const string k_pathBackgroundGeneric = "Sprites/Backgrounds/BackgroundGeneric";
        private const string k_pathBackgroundBasement = "Sprites/Backgrounds/BackgroundBasement";
        private const string k_pathBackgroundRooftopsBase = "Sprites/Backgrounds/BackgroundRooftops_Base";
        private const string k_pathBackgroundRooftopsTrees = "Sprites/Backgrounds/BackgroundRooftops_Trees";

        private const bool k_useCameraDebugFocus = false;

        /// <summary>
        /// Seconds taken by a FocusOnPosition glide.
        /// </summary>
        private const float k_translateDuration = 1.0f;
        /// <summary>
        /// Copied into m_offset.z in Awake, so positions built as target plus offset get this
        /// depth.
        /// </summary>
        public const float k_cameraZ = -10;

        #endregion // Constants

        #region Properties

        public Camera Camera
        {
            get { return m_camera;}
        }

        /// <summary>
        /// This can be the character's CameraTarget child rather than its root, and it is null
        /// while nothing is followed.
        /// </summary>
        public Transform Target
        {
            get { return m_target;}
        }

        #endregion // Properties

        #region MonoBehaviour implementation

        private void Awake ()
        {
            // The parallax layer stays hidden unless Initialise selects zone 4.
            m_objectBackgroundParallax.SetActive(false);

            m_offset = Vector3.zero;
            m_offset.z = k_cameraZ;

            // Narrower screens get a higher offset: the aspect ratio maps to a weight of 1 at 4/3
            // and 0 at 13/6, clamped in between, and that weight scales k_offsetYRange. Example:
            // an aspect of 1.75 lies halfway, giving a weight of 0.5 and an offset of 1 with the
            // (0, 2) range.
            float adjustedAspectRatio = 1 - Mathf.Clamp01((ScreenUtils.AspectRatio() - k_aspectRatioRange.Lower) / k_aspectRatioRange.Length());
            m_offset.y =  k_offsetYRange.Length() * adjustedAspectRatio + k_offsetYRange.Lower;
        }

        private void LateUpdate()
        {
            if (m_target != null)
            {
                FollowTarget();
            }
        }

        private void OnDestroy ()
        {
            // Any glide still running is stopped before teardown.
            TweenUtils.Stop(m_translateTween, false);

            if (m_notificationService != null)
            {
                m_notificationService.RemoveObserver(OnPlayerKilled);
                m_notificationService.RemoveObserver(OnShakeCamera);

                m_notificationService = null;
            }

            RemoveTarget();
        }

        #endregion // MonoBehaviour implementation

        #region Public methods

        public void Initialise(int zoneNumber)
        {
            // The Corgi LevelManager's player becomes the target. The camera snaps straight there
            // and m_cameraTarget is seeded with the same point, so following starts without a
            // glide.
            SetCharacterTarget(LevelManager.Instance.Player);
            transform.position = m_cameraTarget = m_target.position + m_offset;

            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_notificationService.AddObserver(GothNotifications.k_playerKilled, OnPlayerKilled);
            m_notificationService.AddObserver(GothNotifications.k_shakeCamera, OnShakeCamera);

            // Bounds must be stored before InitialiseParallaxBackground runs below, because it
            // reads them.
            m_levelBounds = LevelManager.Instance.LevelBounds;

            // Calculate camera
            float cameraHeight = m_cameraUnitWidth / m_camera.aspect;
            // The view always spans m_cameraUnitWidth world units across, and its height follows
            // from the aspect. Example: a width of 17.75 at aspect 2 gives a height of 8.875 and
            // an orthographic size of 4.4375.
            m_camera.orthographicSize = cameraHeight * 0.5f;

            // Add background
            string backgroundPath;
            // Zone 2 uses the basement art, zone 4 the rooftops plus a tree layer with parallax,
            // and every other zone the generic background.
            switch (zoneNumber)
            {
                case 2:
                    backgroundPath = k_pathBackgroundBasement;
                    break;

                case 4:
                    backgroundPath = k_pathBackgroundRooftopsBase;
                    InitialiseParallaxBackground();
                    m_objectBackgroundParallax.SetActive(true);
                    break;

                default:
                    backgroundPath = k_pathBackgroundGeneric;
                    break;
            }

            Sprite backgroundSprite = ResourceUtils.Load<Sprite>(backgroundPath);
            m_backgroundSprite.sprite = backgroundSprite;
            // Resizing comes after orthographicSize is set, because ResizeSprite reads the view
            // size.
            ResizeSprite(m_backgroundSprite);
        }

        public void AddFocusPoint(Transform focusPoint, float weight)
        {
            // A transform already registered keeps its first weight, and later calls for it are
            // ignored.
            if (!m_focusPoints.ContainsKey(focusPoint))
            {
                m_focusPoints.Add(focusPoint, weight);
            }
        }

        public void RemoveFocusPoint(Transform focusPoint)
        {
            m_focusPoints.RemoveIfContained(focusPoint);
        }

        public void SetCharacterTarget (Character target)
        {
            // Caches the CorgiController and Character that FollowTarget reads every frame.
            m_target = target.transform;
            m_corgiController = m_target.GetComponent<CorgiController> ();
            m_character = target;

            if (m_corgiController == null || m_character == null)
            {
                Debug.LogError ("GothCamera : The Player character doesn't have a CorgiController or Character associated to it, the Camera won't work.");
                return;
            }

            // A child named CameraTarget, when present, becomes the followed point instead of the
            // character root.
            GameObject cameraTarget = m_target.gameObject.FindChildByName("CameraTarget");
            if (cameraTarget != null)
            {
                m_target = cameraTarget.transform;
            }

            // Seeding the last position makes the first frame's movement delta zero.
            m_lastTargetPosition = m_target.position;
        }

        /// <summary>
        /// Glides the camera to look at a position (kept within the level bounds) and calls back
        /// when it arrives. The target is dropped first so the follow does not pull the camera
        /// elsewhere meanwhile; callers set it again in the callback, and the follow carries on
        /// from where the glide ended.
        /// </summary>
        public void FocusOnPosition(Vector3 position, System.Action callback = null)
        {
            // Any earlier glide is stopped so only one tween moves the camera at a time.
            TweenUtils.Stop(m_translateTween, false);
            RemoveTarget();

            // Because the target was just removed, ClampPosition applies only the level bounds
            // here, not the window around the player.
            Vector3 cameraPosition = ClampPosition(position + m_offset);
            m_cameraTarget = cameraPosition;

            m_translateTween = transform.DOMove(cameraPosition, k_translateDuration).SetEase(Ease.InOutSine);
            m_translateTween.OnComplete(() =>
            {
                m_translateTween = null;
                callback.SafeInvoke();
            });
        }

        public void RemoveTarget()
        {
            // With m_target null, LateUpdate stops calling FollowTarget.
            m_target = null;
            m_corgiController = null;
            m_character = null;
            m_lastTargetPosition = Vector3.zero;
        }

        #endregion // Public methods

        #region Private methods

        /// <summary>
        /// Computes this frame's camera position. It moves m_cameraTarget by the player's movement,
        /// the focus-point pull and the look-ahead, then clamps it. The camera steps towards that
        /// target at a limited speed, the player's full horizontal movement is added, and the
        /// result is clamped again. m_cameraTarget carries over between frames, so only
        /// ClampPosition's window around the player limits its drift.
        /// </summary>
        private void FollowTarget ()
        {
            Vector3 newCameraPosition = transform.position;
            Vector3 newTargetPosition = m_cameraTarget;

            float moveSpeed = 1.0f;

            Vector3 focusPoint = GetFocusPoint();
            if (m_debugCameraFocus != null)
            {
                var focusZeroed = focusPoint;
                focusZeroed.z = 0;

                m_debugCameraFocus.position = focusZeroed;
            }

            Vector2 targetPositionDelta2D = m_target.position - m_lastTargetPosition;
            // Only the x part of this scaled delta is used later. Example: with the default (2,
            // 0.75), moving 0.1 right adds 0.2 to the target x.
            Vector2 targetPositionAdditional = Vector2.Scale (targetPositionDelta2D, m_targetRelativeSpeed);

            // On a moving platform, the step equals the vertical movement so the camera keeps
            // pace. Otherwise the camera moves at most m_cameraMoveSpeed units per second.
            if (m_corgiController.State.IsGrounded && m_corgiController.State.WasGroundedLastFrame && targetPositionDelta2D.y != 0 && m_corgiController.State.OnAMovingPlatform)
            {
                moveSpeed = Mathf.Abs(targetPositionDelta2D.y);
            }
            else
            {
                moveSpeed = m_cameraMoveSpeed * Time.deltaTime;
            }

            Vector3 lookDirection = m_character.IsFacingRight ? Vector3.right : Vector3.left;
            // Turning round resets the look-ahead, which then grows over one second to half the
            // horizontal window's span. Example: with the (-2, 2) window, half a second after
            // turning right the offset is +1, and it reaches +2 at one second.
            if (m_prevFacingRight != m_character.IsFacingRight)
            {
                m_lerpTime = 0;
                m_foresightOffset = 0;
            }
            else if (m_lerpTime < 1)
            {
                var foresightTargetPosition = m_target.position + lookDirection * m_horizontalOffsetRange.Length() * 0.5f;
                m_lerpTime = Mathf.Clamp01(m_lerpTime += Time.deltaTime);
                m_foresightOffset = (Vector3.Lerp(m_target.position, foresightTargetPosition, m_lerpTime) - m_target.position).x;
            }

            // Difference between the weighted focus point and the target. It includes m_offset as
            // well as any focus-point pull.
            var focusOffset = focusPoint - m_target.position;
            float targetX = m_cameraTarget.x + targetPositionAdditional.x + focusOffset.x + m_foresightOffset;

            float targetY = m_cameraTarget.y;
            // On the ground the camera aims at the focus point's height. In the air it keeps the
            // previous target height unless focus points are registered, so without them a jump
            // moves the view only through the clamp around the player.
            if (m_corgiController.State.IsGrounded)
            {
                targetY = focusPoint.y;
            }
            else if (m_focusPoints.Count > 0)
            {
                targetY = m_cameraTarget.y + focusOffset.y;
            }

            newTargetPosition = m_cameraTarget = ClampPosition(new Vector3(targetX, targetY, transform.position.z));
            // MoveTowards limits the step to moveSpeed. The player's whole horizontal movement is
            // then added on top, so horizontal tracking does not trail and the speed limit only
            // covers the remaining gap.
            newCameraPosition = Vector3.MoveTowards(transform.position, newTargetPosition, moveSpeed);
            newCameraPosition.x += targetPositionDelta2D.x;

            newCameraPosition = ClampPosition(newCameraPosition);

            newCameraPosition = ClampPosition(newCameraPosition);

            transform.position = newCameraPosition;

            m_lastTargetPosition = m_target.position;
            m_prevFacingRight = m_character.IsFacingRight;
        }

        private void RetrieveLevelBounds()
        {
            // A zero-size Bounds means no level limits. The previous ranges are left untouched,
            // and ClampPosition skips them.
            if (m_levelBounds.size == Vector3.zero)
            {
                return;
            }

            float cameraHeight = m_camera.orthographicSize * 2;
            float cameraWidth = cameraHeight * m_camera.aspect;

            // Allowed camera-centre ranges keep the view inside the level; on an axis where the
            // level is no larger than the view, the centre is pinned to the level's middle.
            // Example: bounds x from 0 to 30 with a view width of 17.75 give a centre range of
            // 8.875 to 21.125.
            if (m_levelBounds.max.x - m_levelBounds.min.x <= cameraWidth)
            {
                m_horizontalBounds.Upper = m_levelBounds.center.x;
                m_horizontalBounds.Lower = m_levelBounds.center.x;
            }
            else
            {
                m_horizontalBounds.Upper = m_levelBounds.max.x - cameraWidth * 0.5f;
                m_horizontalBounds.Lower = m_levelBounds.min.x + cameraWidth * 0.5f;
            }

            if (m_levelBounds.max.y - m_levelBounds.min.y <= cameraHeight)
            {
                m_verticalBounds.Upper = m_levelBounds.center.y;
                m_verticalBounds.Lower = m_levelBounds.center.y;
            }
            else
            {
                m_verticalBounds.Upper = m_levelBounds.max.y - cameraHeight * 0.5f;
                m_verticalBounds.Lower = m_levelBounds.min.y + cameraHeight * 0.5f;
            }
        }

        private Vector3 ClampPosition(Vector3 position)
        {
            var clampedPosition = position;

            // The window around the player is applied first and the level bounds after it, so the
            // bounds win where the two disagree. Without a target, only the level bounds apply.
            if (m_target != null)
            {
                clampedPosition.x = Mathf.Clamp(clampedPosition.x, m_target.position.x + m_horizontalOffsetRange.Lower, m_target.position.x + m_horizontalOffsetRange.Upper);
                clampedPosition.y = Mathf.Clamp(clampedPosition.y, m_target.position.y + m_verticalOffsetRange.Lower, m_target.position.y + m_verticalOffsetRange.Upper);
            }

            // The bounds ranges are rebuilt on every clamp from the current view size.
            RetrieveLevelBounds();

            if (m_levelBounds.size != Vector3.zero)
            {
                clampedPosition.x = Mathf.Clamp(clampedPosition.x, m_horizontalBounds.Lower, m_horizontalBounds.Upper);
                clampedPosition.y = Mathf.Clamp(clampedPosition.y, m_verticalBounds.Lower, m_verticalBounds.Upper);
            }

            return clampedPosition;
        }

        private Vector3 GetFocusPoint()
        {
            // The target, raised by m_offset, counts with weight 1 and each focus point with its
            // own weight. Example: a target point of (0, 2) and one focus point at (4, 0) with
            // weight 1 average to (2, 1); z is averaged the same way.
            float totalWeight = 1.0f;
            Vector3 totalPosition = m_target.position + m_offset;

            foreach(var entry in m_focusPoints)
            {
                totalWeight += entry.Value;
                totalPosition += entry.Key.position * entry.Value;
            }

            totalPosition /= totalWeight;

            return totalPosition;
        }

        private void ResizeSprite(SpriteRenderer spriteRenderer)
        {
            float cameraHeight = m_camera.orthographicSize * 2;
            float cameraWidth = m_camera.aspect * cameraHeight;

            // A uniform scale keeps the sprite's proportions, and taking the larger ratio makes it
            // cover the whole view, overflowing on the other axis. Example: a 20 by 8 sprite in a
            // 17.75 by 8.875 view is scaled by about 1.11.
            Vector2 spriteExtents = spriteRenderer.sprite.bounds.size;
            Vector2 scaleRatio = new Vector2(cameraWidth / spriteExtents.x, cameraHeight / spriteExtents.y);

            // Get the max to ensure the entire background is visible at certain aspect ratios
            float max = Mathf.Max(scaleRatio.x, scaleRatio.y);

            // Finally set the scale
            Vector2 finalScale = new Vector2(max, max);
            spriteRenderer.transform.localScale = finalScale;
        }

        private void OnPlayerKilled(Notification notification)
        {
            RemoveTarget();
        }

        private void OnShakeCamera(Notification notification)
        {
            // A missing key leaves its value at 0 and logs a warning, but the shake is still
            // added, so a missing duration gives a shake that lasts only until time advances.
            float duration = 0;
            float moveMagnitude = 0;
            float rotateMagnitude = 0;

            if (notification.m_data.ContainsKey("ShakeDuration"))
            {
                duration = notification.m_data["ShakeDuration"].AsFloat();
            }
            else
            {
                Debug.LogWarning("No camera shake duration found");
            }

            if (notification.m_data.ContainsKey("ShakeMoveMagnitude"))
            {
                moveMagnitude = notification.m_data["ShakeMoveMagnitude"].AsFloat();
            }
            else
            {
                Debug.LogWarning("No camera shake move magnitude found");
            }

            if (notification.m_data.ContainsKey("ShakeRotateMagnitude"))
            {
                rotateMagnitude = notification.m_data["ShakeRotateMagnitude"].AsFloat();
            }
            else
            {
                Debug.LogWarning("No camera shake rotate magnitude found");
            }

            m_cameraShake.AddShake(duration, moveMagnitude, rotateMagnitude);
        }

        private void InitialiseParallaxBackground()
        {
            Sprite parallaxSprite = ResourceUtils.Load<Sprite>(k_pathBackgroundRooftopsTrees);
            m_spriteBackgroundParallax.sprite = parallaxSprite;
            ResizeSprite(m_spriteBackgroundParallax);

            // Reposition
            RangeFloat vertialBounds = new RangeFloat(m_levelBounds.min.y, m_levelBounds.max.y);
            // The camera centre can travel from one orthographic size above the level's bottom to
            // one below its top, which keeps the view inside the level.
            vertialBounds.Upper -= m_camera.orthographicSize;
            vertialBounds.Lower += m_camera.orthographicSize;

            // The layer is offset downwards by the camera's fraction along that travel times the
            // view height. Example: a level from y 0 to 20 with size 5 gives travel from 5 to 15,
            // and a camera at 15 yields weight 1 and a layer y of -10.
            float cameraHeightBaseWeight = (m_camera.transform.position.y - vertialBounds.Lower) / vertialBounds.Length();
            float positionWeight = -(cameraHeightBaseWeight * m_camera.orthographicSize * 2);
            Vector3 position = m_objectBackgroundParallax.transform.localPosition;
            position.y = positionWeight;
            m_objectBackgroundParallax.transform.localPosition = position;

            // Move speed
            float movementSpeed = m_camera.orthographicSize * 2 / vertialBounds.Length();
            // The vertical scale is view height over travel length (10 over 10 in the example
            // above) and is negated, so the layer moves against the camera vertically. The x scale
            // is 0, so horizontal camera movement does not move the layer.
            m_parallaxBackground.Enable(m_camera);
            m_parallaxBackground.SetMovementScale(new Vector3(0, -movementSpeed));
        }

        #endregion // Private methods

        #region Editor fields

        [SerializeField] private Camera m_camera = null;
        [SerializeField] private GameObject m_debugCameraFocusPrefab = null;
        [SerializeField] private SpriteRenderer m_backgroundSprite;
        [SerializeField] private CameraShake m_cameraShake = null;

        [SerializeField] private GameObject m_objectBackgroundParallax = null;
        [SerializeField] private SpriteRenderer m_spriteBackgroundParallax = null;
        [SerializeField] private CameraParallax m_parallaxBackground = null;

        [SerializeField] private Vector2 m_targetRelativeSpeed = new Vector2 (2.0f, 0.75f);
        /// <summary>
        /// Maximum camera step in world units per second when not riding a moving platform.
        /// </summary>
        [SerializeField] private float m_cameraMoveSpeed = 5f;

        /// <summary>
        /// World units visible across the screen; Initialise derives orthographicSize from this
        /// value.
        /// </summary>
        [SerializeField] private float m_cameraUnitWidth = 17.75f;

        #endregion // Editor fields

        #region Fields

        // Private caching
        private Vector3 m_cameraTarget = Vector3.zero;
        /// <summary>
        /// m_cameraTarget above is the desired position carried between frames. This field holds
        /// the target's position last frame, and the difference gives the player's per-frame
        /// movement.
        /// </summary>
        private Vector3 m_lastTargetPosition = Vector3.zero;

        private Transform m_target = null;
        private CorgiController m_corgiController = null;
        private Character m_character = null;
        private Tweener m_translateTween;

        private NotificationService m_notificationService = null;
        /// <summary>
        /// Extra points the camera is drawn towards, each weighted relative to the target's weight
        /// of 1.
        /// </summary>
        private Dictionary<Transform, float> m_focusPoints = new Dictionary<Transform, float>();

        /// <summary>
        /// Window around the target within which the camera centre is clamped; its horizontal span
        /// also sets the look-ahead distance.
        /// </summary>
        private readonly RangeFloat m_horizontalOffsetRange = new RangeFloat(-2, 2);
        private readonly RangeFloat m_verticalOffsetRange = new RangeFloat(-3.5f, 3);
        /// <summary>
        /// Vertical offset range and aspect-ratio range that Awake uses to place the camera above
        /// the target.
        /// </summary>
        private readonly RangeFloat k_offsetYRange = new RangeFloat(0, 2);
        private readonly RangeFloat k_aspectRatioRange = new RangeFloat(4f / 3f, 13f / 6f);

        private Transform m_debugCameraFocus = null;

        private Bounds m_levelBounds;
        /// <summary>
        /// Allowed camera-centre ranges, rebuilt from m_levelBounds by RetrieveLevelBounds.
        /// </summary>
        private RangeFloat m_horizontalBounds = new RangeFloat();
        private RangeFloat m_verticalBounds = new RangeFloat();

        private bool m_prevFacingRight = false;
        /// <summary>
        /// Look-ahead progress from 0 to 1 and the resulting x offset, both reset whenever the
        /// character turns.
        /// </summary>
        private float m_lerpTime = 0;
        private float m_foresightOffset = 0;
        private Vector3 m_offset = Vector3.zero;

        #endregion // Fields
    }
}
