/*
 * Runs a companion bug that hovers near its carrier and flies toward the best nearby target.
 * Initialise sizes a trigger circle and a visible distance from the camera, spawns the bug prefab
 * with its SeekerView, and listens for player revival. Trigger enter and exit keep a list of
 * targets sorted by priority and then by distance, and the first entry becomes the active target.
 * While active, Update chooses a destination each frame and moves the bug toward it at a fixed
 * step, adding a looping bob. SetActive(false) clears the targets and destroys this object.
 */
using System.Collections.Generic;
using CoreFramework;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public sealed class SeekerComponent : MonoBehaviour
    {
        //
        // Members
        //
        private const string k_bugPrefabPath = "Prefabs/Boosts/SeekerBug";

        /// <summary>
        /// These scale the half-extents of the camera view: the trigger radius uses the larger
        /// half-extent times 1.2, and the visible distance uses the smaller one times 0.9.
        /// </summary>
        private const float k_minRelativeRadius = 0.9f;
        private const float k_maxRelativeRadius = 1.2f;
        private const float k_upOffset = 1.5f;
        private const float k_circleCastDistance = 0.1f;

        /// <summary>
        /// Peak of the bob; m_bobOffsetY runs from 0 to 1.25 and back in legs of 0.8 s and is added
        /// to every destination.
        /// </summary>
        private const float k_bobOffsetY = 1.25f;
        private const float k_bobDuration = 0.8f;
        /// <summary>
        /// Maximum distance the bug moves per Update call.
        /// </summary>
        private const float k_translateSpeed = 0.3f;

        [SerializeField] private CircleCollider2D m_circleCollider;
        
        /// <summary>
        /// Reused as scratch space: it first holds the vector from this object to the target, then
        /// the bug's destination.
        /// </summary>
        private Vector3 m_deltaVector = Vector3.zero;

        private bool m_active;
        private float m_bobOffsetY;
        private float m_visibleDistance;
        private Character m_character;
        private GameObject m_bugObject;
        private NotificationService m_notificationService;
        private SeekerTarget m_activeTarget;

        private SeekerView m_seekerView;
        private List<SeekerTarget> m_targets = new List<SeekerTarget>();

        /// <summary>
        /// Idle spot above and behind this object; GetIdlePosition mirrors x when the character
        /// faces left.
        /// </summary>
        private readonly Vector3 k_idleOffset = new Vector3(-1.5f, 2.5f, 0.0f);

        private Tweener m_bobTween;

        //
        // Unity
        //
        public void Awake()
        {
        }

        public void OnTriggerEnter2D(Collider2D collider)
        {
            var targetView = collider.gameObject.FindComponent<SeekerTargetView>();
            
            // Duplicates are ignored. The priority is copied from the view on entry, and the list
            // is sorted again so a new target can take over at once.
            if (targetView != null && !HasTarget(targetView))
            {
                var target = new SeekerTarget(targetView, targetView.Priority);
                m_targets.Add(target);
                SortTargets();
            }
        }

        public void OnTriggerExit2D(Collider2D collider)
        {
            var targetView = collider.gameObject.FindComponent<SeekerTargetView>();

            if (targetView != null)
            {
                var target = FindTarget(targetView);
                
                if (target != null)
                {
                    m_targets.Remove(target);
                }

                // Sorts even when the view was not in the list, which refreshes the active target
                // and the bug's active look.
                SortTargets();
            }
        }

        public void OnDestroy()
        {
            // Remove all targets
            if (!m_targets.IsNullOrEmpty())
            {
                ClearTargets();
                m_targets = null;
            }

            // Destroy bug
            if (m_bugObject != null)
            {
                Destroy(m_bugObject);
                m_bugObject = null;
            }

            // Remove observers
            if (m_notificationService != null)
            {
                m_notificationService.RemoveObserver(OnPlayerRevived);
                m_notificationService = null;
            }
        }

        public void Update()
        {
            if (m_active)
            {
                if (m_activeTarget != null)
                {
                    // Distances change as things move, so with more than one target the order is
                    // recomputed every frame.
                    if (m_targets.Count > 1)
                    {
                        SortTargets();
                    }

                    m_deltaVector = m_activeTarget.m_view.transform.position - transform.position;

                    // For example, with a visible distance of 4.5, a target 3 units away is
                    // approached directly at a point 1.5 above it, while a target 8 units away
                    // gives a point 4.5 units from this object in the same direction.
                    if (m_deltaVector.magnitude < m_visibleDistance)
                    {
                        m_deltaVector = m_activeTarget.m_view.transform.position + Vector3.up * k_upOffset;
                        m_deltaVector.y += m_bobOffsetY;
                    }
                    else
                    {
                        m_deltaVector = transform.position + m_deltaVector.normalized * m_visibleDistance;
                        m_deltaVector.y += m_bobOffsetY;
                    }
                }
                else
                {
                    m_deltaVector = GetIdlePosition();
                }

                // MoveTowards caps each step at 0.3 units and stops on the destination without
                // overshooting.
                m_bugObject.transform.position = Vector3.MoveTowards(m_bugObject.transform.position,
                    m_deltaVector, k_translateSpeed);

                // The sprite faces the same way as the character, and flipX is written only when
                // it changes.
                var flipX = !m_character.IsFacingRight;

                if (flipX != m_seekerView.SpriteRenderer.flipX)
                {
                    m_seekerView.SpriteRenderer.flipX = flipX;
                }
            }
        }

        //
        // Public API
        //
        public void Initialise(Character character, Camera camera)
        {
            m_character = character;

            var cameraHeight = camera.orthographicSize * 2;
            var cameraWidth = cameraHeight * camera.aspect;
            // For example, orthographic size 5 and aspect 16:9 give a view of 17.78 by 10. That
            // makes a trigger radius of 17.78 × 0.5 × 1.2 ≈ 10.67 and a visible distance of 10 ×
            // 0.5 × 0.9 = 4.5, so targets register well before the bug flies all the way to them.
            m_circleCollider.radius = Mathf.Max(cameraWidth, cameraHeight) * 0.5f * k_maxRelativeRadius;
            m_visibleDistance = Mathf.Min(cameraWidth, cameraHeight) * 0.5f * k_minRelativeRadius;

            // Setup bug
            m_bugObject = ResourceUtils.LoadAndInstantiateGameObject(k_bugPrefabPath);
            m_bugObject.transform.localPosition = Vector3.zero;
            m_seekerView = m_bugObject.GetComponentOrAssert<SeekerView>();
            m_seekerView.Initialise();

            // Bind to player revived
            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_notificationService.AddObserver(GothNotifications.k_playerRevived, OnPlayerRevived);
        }

        public void SetActive(bool active)
        {
            // Repeated calls with the same state only log a warning, so the bob tween is never
            // started twice.
            if (m_active == active)
            {
                Debug.LogWarningFormat("Seeker already in {0} state", active);
                return;
            }

            m_active = active;

            if (!m_active)
            {
                Disable();
            }
            else
            {
                // The bug starts at the idle spot instead of flying in from wherever it was.
                m_bugObject.transform.position = GetIdlePosition();

                // Start bobbing
                m_bobTween = DOTween
                    .To(() => m_bobOffsetY, y => m_bobOffsetY = y, k_bobOffsetY, k_bobDuration)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetEase(Ease.InOutSine);
            }
        }

        public bool HasTarget(SeekerTargetView targetView)
        {
            var target = FindTarget(targetView);
            return target != null;
        }

        //
        // Internal
        //
        private void TryDelete()
        {
            if (!m_active)
            {
                Destroy(gameObject);
            }
        }

        //
        // Targets
        //

        private void Disable()
        {
            ClearTargets();
            TweenUtils.Stop(m_bobTween, false);
            // A zero radius stops further trigger entries before TryDelete destroys the object.
            m_circleCollider.radius = 0.0f;

            TryDelete();
        }

        private void ClearTargets()
        {
            if (!m_targets.IsNullOrEmpty())
            {
                m_targets.Clear();
            }

            m_activeTarget = null;
        }

        private SeekerTarget FindTarget(SeekerTargetView targetView)
        {
            SeekerTarget target = null;

            // Guards against the list being null after OnDestroy, or empty.
            if (!m_targets.IsNullOrEmpty())
            {
                target = m_targets.Find(seekerTarget => seekerTarget.m_view == targetView);
            }

            return target;
        }

        private void SortTargets()
        {
            if (m_targets != null && m_targets.Count > 0)
            {
                m_targets.Sort(SortTargets);
                m_activeTarget = m_targets[0];
            }
            else
            {
                m_activeTarget = null;
            }

            m_seekerView.SetActive(m_activeTarget != null);
        }

        /// <summary>
        /// Comparison for List.Sort: the lower m_priority number sorts first, and at equal priority
        /// the target nearer this object comes first. A priority 0 target therefore beats a
        /// priority 2 target regardless of distance.
        /// </summary>
        private int SortTargets(SeekerTarget targetA, SeekerTarget targetB)
        {
            var sortResult = 0;

            if (targetA.m_priority == targetB.m_priority)
            {
                var deltaA = transform.position - targetA.m_view.transform.position;
                var deltaB = transform.position - targetB.m_view.transform.position;

                sortResult = deltaA.magnitude < deltaB.magnitude ? -1 : 1;
            }
            else
            {
                sortResult = targetA.m_priority > targetB.m_priority ? 1 : -1;
            }

            return sortResult;
        }

        private Vector3 GetIdlePosition()
        {
            var idlePosition = k_idleOffset;

            if (!m_character.IsFacingRight)
            {
                // Mirroring x keeps the idle spot behind the facing direction: 1.5 units left when
                // facing right, and 1.5 units right when facing left.
                idlePosition.x *= -1.0f;
            }

            idlePosition = transform.position + idlePosition;
            idlePosition.y += m_bobOffsetY;
            return idlePosition;
        }

        private void OnPlayerRevived(Notification notification)
        {
            // After a revive the bug snaps straight back to the idle spot instead of travelling
            // there.
            m_bugObject.transform.position = GetIdlePosition();
        }
    }
}
