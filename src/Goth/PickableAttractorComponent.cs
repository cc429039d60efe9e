/*
 * Pulls grind pickups that enter its trigger toward a target and collects them on arrival.
 * OnTriggerEnter2D registers each new pickup once, turns off its gravity and solid collision, and
 * defaults the target to this transform. Update then moves every registered pickup in a straight
 * line, with a speed that grows each frame. Disable stops new entries and hides the view while
 * pickups already in flight are still delivered, and the object destroys itself once none remain.
 */
using System.Collections.Generic;
using CoreFramework;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public class PickableAttractorComponent : FollowComponent
    {
        /// <summary>
        /// Added to a pickup's per-frame step on each Update: frame 1 moves 0.02 units and frame 10
        /// moves 0.2.
        /// </summary>
        private const float k_pickableAcceleration = 0.02f;

        /// <summary>
        /// Per-pickup state, where m_speed is the distance moved per Update.
        /// </summary>
        private struct PickableData
        {
            public GothPickable m_pickable;
            public float m_speed;
        }

        [SerializeField] protected Collider2D m_collider;
        [SerializeField] protected GameObject m_view;

        private Transform m_attractorTarget;
        private Tweener m_tweenPosition;

        private bool m_enabled = true;
        private List<PickableData> m_activePickables = new List<PickableData>();

        protected virtual void OnDestroy()
        {
            TweenUtils.Stop(m_tweenPosition, false);
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            var pickable = collider.GetComponent<GothPickable>();

            if (pickable != null && pickable.IsGrindPickup())
            {
                var alreadyHaveItem = false;

                // The linear scan keeps a pickup from being registered twice when its collider
                // enters again.
                foreach (var pickableData in m_activePickables)
                {
                    if (pickableData.m_pickable == pickable)
                    {
                        alreadyHaveItem = true;
                        break;
                    }
                }

                if (!alreadyHaveItem)
                {
                    var pickableData = new PickableData();
                    pickableData.m_pickable = pickable;
                    pickableData.m_speed = 0f;
                    m_activePickables.Add(pickableData);

                    var rigidbody = collider.GetComponent<Rigidbody2D>();

                    // Zero gravity and velocity stop physics from fighting the positions written
                    // in Update, and making the collider a trigger lets the pickup pass through
                    // other colliders.
                    if (rigidbody != null)
                    {
                        rigidbody.gravityScale = 0f;
                        rigidbody.velocity = Vector2.zero;
                    }

                    collider.isTrigger = true;

                    var collectibleView = pickable.GetComponentInChildren<CollectibleView>();
                    collectibleView.ForceDisableSequences();

                    // If no target is set, default to the transform of this component
                    if (m_attractorTarget == null)
                    {
                        m_attractorTarget = transform;
                    }
                }
            }
        }

        protected override void Update()
        {
            base.Update();

            // Destruction waits until Disable has run and every pickup in flight has been
            // collected or destroyed.
            if (!m_enabled && m_activePickables.Count == 0)
            {
                Destroy(gameObject);
            }
            else
            {
                var numPickables = m_activePickables.Count;

                // Walks backwards so RemoveAt does not shift entries that have not been visited
                // yet.
                for (var i = numPickables - 1; i >= 0; --i)
                {
                    var pickableData = m_activePickables[i];

                    // Pickups destroyed elsewhere show up as null and are dropped.
                    if (pickableData.m_pickable == null)
                    {
                        m_activePickables.RemoveAt(i);
                    }
                    else
                    {
                        pickableData.m_speed += k_pickableAcceleration;
                        // PickableData is a struct, so the incremented copy has to be written back
                        // into the list.
                        m_activePickables[i] = pickableData;
                        var pickPosition = m_activePickables[i].m_pickable.transform.position;
                        var distance = Vector3.Distance(pickPosition, m_attractorTarget.position);

                        // Collecting as soon as the remaining distance fits in one step avoids
                        // overshooting: at speed 0.3, a pickup 0.25 units away is picked instead
                        // of moved.
                        if (distance <= m_activePickables[i].m_speed)
                        {
                            m_activePickables[i].m_pickable.PickItem(false);
                            m_activePickables.RemoveAt(i);
                        }
                        else
                        {
                            // Otherwise the pickup moves exactly m_speed units along the
                            // normalised direction to the target.
                            var destinationDir = (m_attractorTarget.position - pickPosition).normalized;
                            destinationDir *= m_activePickables[i].m_speed;
                            destinationDir += pickPosition;

                            m_activePickables[i].m_pickable.transform.position = destinationDir;
                        }
                    }
                }
            }
        }

        public void SetAttractorTarget(Transform target)
        {
            m_attractorTarget = target;
        }

        public void Disable()
        {
            m_enabled = false;
            // Disabling the collider stops new pickups from registering, while registered ones
            // keep moving in Update.
            m_collider.enabled = false;

            // Hide view straight away
            if (m_view != null)
            {
                m_view.SetActive(false);
            }
        }
    }
}
