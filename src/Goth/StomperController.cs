/*
 * Drives a stomper obstacle through a four-state machine: Idle, an optional initial delay,
 * stomping down to a target, and returning to the placement's position. Continuous stompers loop
 * on their own with a delay between cycles. Triggered stompers wait in Idle for OnTriggerDrop and
 * go back to Idle after each return. The view performs each move and reports its end through
 * OnStompingComplete, which clears m_moving; the update handlers check that flag and Time.time to
 * decide when to advance. A landing shakes the camera, scaled by horizontal distance to the
 * player, and plays impact particles and a sound.
 */
using CoreFramework;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public sealed class StomperController : ObstacleController
    {
        // Adjustment due to shake position issues with parent objects
        private readonly Vector3 k_tileColliderOffset = new Vector3(0.0f, -2.5f / 16.0f, 0.0f);
        /// <summary>
        /// Within 7 units of the player the shake is at full strength. It then fades linearly to
        /// nothing over the next 10 units, so it is gone at 17 units.
        /// </summary>
        private const float k_shakeMinimumDistance = 7.0f;
        private const float k_shakeFalloffDistance = 10.0f;
        /// <summary>
        /// Base shake values. m_shakeData receives the magnitudes scaled by distance, while the
        /// duration stays at 0.25.
        /// </summary>
        private readonly Dictionary<object, object> k_defaultShakeData = new Dictionary<object, object>
        {
            { "ShakeDuration", 0.25f },
            { "ShakeMoveMagnitude", 0.2f },
            { "ShakeRotateMagnitude", 0.75f },
        };

        private sealed class StomperFSMDescriptor : FSMDescriptor
        {
            public enum State
            {
                Idle,
                InitialDelay,
                Stomping,
                Returning
            }

            public enum Action
            {
                Stomp,
                Return,
                Reset
            }

            public StomperFSMDescriptor()
            {
                // Stomp from Idle goes through InitialDelay, but from Returning it goes straight
                // to Stomping, so continuous cycles skip the initial delay. Reset is defined from
                // every state except Idle.
                AddTransitionInfo(Action.Stomp, State.Idle, State.InitialDelay);
                AddTransitionInfo(Action.Stomp, State.InitialDelay, State.Stomping);
                AddTransitionInfo(Action.Stomp, State.Returning, State.Stomping);
                AddTransitionInfo(Action.Return, State.Stomping, State.Returning);
                AddTransitionInfo(Action.Reset, State.InitialDelay, State.Idle);
                AddTransitionInfo(Action.Reset, State.Stomping, State.Idle);
                AddTransitionInfo(Action.Reset, State.Returning, State.Idle);
            }
        };

        private FSM<StomperFSMDescriptor> m_fsm = null;
        public Vector3 m_destination { get; private set; }

        private StomperView m_view = null;
        private NotificationService m_notificationService = null;
        private ObstacleImportData m_importData = null;
        private ObstacleData m_obstacleData = null;
        private bool m_moving = false;
        private bool m_stompingDown = false;
        /// <summary>
        /// Shake notification payload that is reused each time. Its magnitudes are overwritten
        /// before each post.
        /// </summary>
        private Dictionary<string, object> m_shakeData = new Dictionary<string, object>
        {
            { "ShakeDuration", 0.25f },
            { "ShakeMoveMagnitude", 0.0f },
            { "ShakeRotateMagnitude", 0.0f },
        };

        /// <summary>
        /// Time the last move finished. It is used for the reset delay at the bottom and for the
        /// delay between cycles at the top.
        /// </summary>
        private float m_timeMovingCompleted = 0.0f;
        private float m_timeEnteredInitialDelay = 0.0f;

        public StomperController(LocalDirector localDirector, StomperView view, ObstacleImportData importData, ObstacleData obstacleData)
            : base(localDirector, view, importData, obstacleData)
        {
            m_importData = importData;
            m_obstacleData = obstacleData;
            m_view = view;

            m_destination = m_importData.m_destination + k_tileColliderOffset;

            m_notificationService = GlobalDirector.Service<NotificationService>();

            m_fsm = new FSM<StomperFSMDescriptor>();
            m_fsm.AddStateBinding(StomperFSMDescriptor.State.Idle, StartIdleState, null, null);
            m_fsm.AddStateBinding(StomperFSMDescriptor.State.InitialDelay, StartInitialDelayState, UpdateInitialDelayState, null);
            m_fsm.AddStateBinding(StomperFSMDescriptor.State.Stomping, StartStompingState, UpdateStompingState, null);
            m_fsm.AddStateBinding(StomperFSMDescriptor.State.Returning, StartReturningState, UpdateReturningState, null);
        }

        public override void Initialise()
        {
            base.Initialise();

            m_fsm.Start(StomperFSMDescriptor.State.Idle);
        }

        public void OnTriggerDrop()
        {
            // A trigger only starts a stomp from Idle, so a trigger in the middle of a cycle is
            // ignored.
            if (m_fsm.IsInState(StomperFSMDescriptor.State.Idle))
            {
                m_fsm.ExecuteAction(StomperFSMDescriptor.Action.Stomp);
            }
        }

        public void Reset()
        {
            // Guarded because the state machine defines no Reset action from Idle.
            if (!m_fsm.IsInState(StomperFSMDescriptor.State.Idle))
            {
                m_view.Reset();
                m_fsm.ExecuteAction(StomperFSMDescriptor.Action.Reset);
            }
        }

        public override void EntityUpdate()
        {
            base.EntityUpdate();

            m_fsm.UpdateFSM();
        }

        private void StartIdleState()
        {
            // A continuous stomper leaves Idle as soon as it enters it. It therefore starts
            // cycling on Initialise and again after any Reset.
            if (m_importData.m_behaviour == ObstacleBehaviour.Continuous)
            {
                m_fsm.ExecuteAction(StomperFSMDescriptor.Action.Stomp);
            }
        }

        private void StartInitialDelayState()
        {
            // A zero delay passes straight on to Stomping during the same entry.
            if (m_importData.m_initialDelay == 0.0f)
            {
                m_fsm.ExecuteAction(StomperFSMDescriptor.Action.Stomp);
            }
            else
            {
                m_timeEnteredInitialDelay = Time.time;
            }
        }

        private void UpdateInitialDelayState()
        {
            if (Time.time - m_timeEnteredInitialDelay > m_importData.m_initialDelay)
            {
                m_fsm.ExecuteAction(StomperFSMDescriptor.Action.Stomp);
            }
        }

        private void StartStompingState()
        {
            // Subscribed for each move and removed in OnStompingComplete, so each completion is
            // handled only once.
            m_view.OnStompingComplete += OnStompingComplete;
            m_moving = true;
            m_stompingDown = true;
            // Solid on the way down and not solid on the way back (see StartReturningState).
            m_view.SetSolidity(true);
            m_view.StartMoving(m_destination, m_importData.m_duration);
        }

        private void UpdateStompingState()
        {
            // Waits at the bottom for the metadata ResetDelay after landing. With the default of
            // 0, it returns on the first update after landing.
            if (!m_moving && Time.time - m_timeMovingCompleted > m_obstacleData.m_resetDelay)
            {
                m_fsm.ExecuteAction(StomperFSMDescriptor.Action.Return);
            }
        }

        private void OnStompingComplete()
        {
            m_view.OnStompingComplete -= OnStompingComplete;
            m_moving = false;
            m_timeMovingCompleted = Time.time;

            // Effects only play when the move that just finished was the downward stomp.
            if (m_stompingDown)
            {
                // Perform screenshake relative to Player's position
                float distanceFromPlayer = Mathf.Abs(m_view.transform.position.x - LevelManager.Instance.Player.transform.position.x);
                // Example: a player 12 units away gives 1 - (12-7)/10 = 0.5, so the move magnitude
                // is 0.1 and the rotate magnitude is 0.375. At 17 units or more the factor is 0
                // and no shake is posted.
                float distanceFactor = 1.0f - Mathf.Clamp01((distanceFromPlayer - k_shakeMinimumDistance) / k_shakeFalloffDistance);
                if (distanceFactor > 0.0f)
                {
                    m_shakeData["ShakeMoveMagnitude"] = (float)k_defaultShakeData["ShakeMoveMagnitude"] * distanceFactor;
                    m_shakeData["ShakeRotateMagnitude"] = (float)k_defaultShakeData["ShakeRotateMagnitude"] * distanceFactor;
                    m_notificationService.PostNotification(GothNotifications.k_shakeCamera, null, m_shakeData);
                }

                // Particles
                m_view.ImpactParticle.Play();

                // Audio
                Vector3 audioPosition = m_view.transform.position;
                // Depth is set to zero before the 3D sound plays.
                audioPosition.z = 0;
                m_audioService.Play3DSound("CrusherLanding", audioPosition);
            }
        }

        private void StartReturningState()
        {
            m_view.OnStompingComplete += OnStompingComplete;
            m_moving = true;
            m_stompingDown = false;
            m_view.SetSolidity(false);
            // Returns to the placement object's world position, taking the same duration as the
            // stomp.
            m_view.StartMoving(m_importData.transform.position, m_importData.m_duration);
        }

        private void UpdateReturningState()
        {
            if (!m_moving)
            {
                // Continuous stompers wait m_delay at the top before stomping again. Triggered
                // ones go back to Idle to wait for the next trigger.
                switch (m_importData.m_behaviour)
                {
                    case ObstacleBehaviour.Continuous:
                        if (Time.time - m_timeMovingCompleted > m_importData.m_delay)
                        {
                            m_fsm.ExecuteAction(StomperFSMDescriptor.Action.Stomp);
                        }
                        break;
                    case ObstacleBehaviour.Triggered:
                        m_fsm.ExecuteAction(StomperFSMDescriptor.Action.Reset);
                        break;
                    default:
                        Debug.LogErrorFormat("Invalid ObstacleBehaviour: {0}", m_importData.m_behaviour);
                        break;
                }
            }
        }
    }
}
