/*
 * Drives a crusher obstacle through a three-state machine. It sits in Idle until OnTriggerDrop
 * fires Move, stays in Moving while the view animates toward a destination, and enters
 * FinishedMoving when the view raises OnMovingCompleted; Reset returns it to Idle. The FSM state
 * bindings run the entry and per-frame callbacks: the moving-loop sound starts on entering Moving,
 * follows the view on each Moving update, and stops on landing, disposal or Reset. Landing also
 * posts a camera-shake notification with k_shakeData and plays a one-shot landing sound.
 */
using CoreFramework;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public sealed class CrusherController : ObstacleController
    {
        private sealed class CrusherFSMDescriptor : FSMDescriptor
        {
            public enum State
            {
                Idle,
                Moving,
                FinishedMoving
            };

            public enum Action
            {
                Move,
                FinishMoving,
                Reset
            };

            /// <summary>
            /// Move is legal only from Idle and FinishMoving only from Moving. Reset returns to
            /// Idle from either non-idle state, so Idle has no Reset transition, which is why
            /// Reset() returns early there.
            /// </summary>
            public CrusherFSMDescriptor()
            {
                AddTransitionInfo<Action, State>(Action.Move, State.Idle, State.Moving);
                AddTransitionInfo<Action, State>(Action.FinishMoving, State.Moving, State.FinishedMoving);
                AddTransitionInfo<Action, State>(Action.Reset, State.Moving, State.Idle);
                AddTransitionInfo<Action, State>(Action.Reset, State.FinishedMoving, State.Idle);
            }
        }

        /// <summary>
        /// Sent unchanged as the payload of the shake-camera notification on each landing.
        /// </summary>
        private readonly Dictionary<string, System.Object> k_shakeData = new Dictionary<string, System.Object>
        {
            { "ShakeDuration", 0.2f },
            { "ShakeMoveMagnitude", 0.2f },
            { "ShakeRotateMagnitude", 0.7f }
        };

        private FSM<CrusherFSMDescriptor> m_fsm;
        private NotificationService m_notificationService;

        private CrusherView m_view;
        private ObstacleImportData m_importData;
        private Vector3 m_destination = Vector3.zero;

        private AudioAdapter m_audioMoving;

        public CrusherController(LocalDirector localDirector, CrusherView view, ObstacleImportData importData, ObstacleData obstacleData) : base(localDirector, view, importData, obstacleData)
        {
            m_importData = importData;
            m_view = view;

            // Shifts the imported destination by half of one less than each dimension. For
            // example, width 3 and height 2 add 1 to x and 0.5 to y, while a 1×1 obstacle keeps
            // the destination unchanged.
            m_destination = m_importData.m_destination;
            m_destination.x += (importData.m_width - 1) / 2.0f;
            m_destination.y += (importData.m_height - 1) / 2.0f;

            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_fsm = new FSM<CrusherFSMDescriptor>();

            m_fsm.AddStateBinding(CrusherFSMDescriptor.State.Idle, null, null, null);
            m_fsm.AddStateBinding(CrusherFSMDescriptor.State.Moving, StartMovingState, UpdateMovingState, null);
            m_fsm.AddStateBinding(CrusherFSMDescriptor.State.FinishedMoving, StartFinishedMovingState, null, null);
        }

        public override void Initialise()
        {
            base.Initialise();
            
            m_fsm.Start(CrusherFSMDescriptor.State.Idle);
        }

        public override void OnEntityDispose()
        {
            base.OnEntityDispose();

            if (m_audioMoving != null)
            {
                m_audioMoving.Stop();
                m_audioMoving = null;
            }
        }

        public void OnTriggerDrop()
        {
            if (!m_fsm.IsInState(CrusherFSMDescriptor.State.Idle))
                return;

            m_fsm.ExecuteAction(CrusherFSMDescriptor.Action.Move);
        }

        public void Reset()
        {
            if (m_fsm.IsInState(CrusherFSMDescriptor.State.Idle))
                return;

            // Stops the moving sound and resets the view before the FSM leaves Moving or
            // FinishedMoving, since Idle's binding has no entry callback to do it.
            if (m_audioMoving != null)
            {
                m_audioMoving.Stop();
                m_audioMoving = null;
            }

            m_view.Reset();
            m_fsm.ExecuteAction(CrusherFSMDescriptor.Action.Reset);
        }

        private void StartMovingState()
        {
            // Subscribed on entry to Moving and removed again by OnMovingCompleted before that
            // handler fires FinishMoving.
            m_view.OnMovingCompleted += OnMovingCompleted;
            m_view.StartMoving(m_destination, m_importData.m_duration);

            var position = m_view.transform.position;
            position.z = 0.0f;

            // The null check keeps a single moving-loop sound, placed at the view's x and y with z
            // forced to 0.
            if (m_audioMoving == null)
                m_audioMoving = m_audioService.Play3DSound(AudioKeys.Sfx.k_crusherMoving, position);
        }

        private void UpdateMovingState()
        {
            if (m_audioMoving != null)
            {
                var position = m_view.transform.position;
                position.z = 0.0f;
                m_audioMoving.SetPosition(position);
            }
        }

        private void StartFinishedMovingState()
        {
            // Stops the moving loop so it does not overlap the landing sound played below.
            if (m_audioMoving != null)
            {
                m_audioMoving.Stop();
                m_audioMoving = null;
            }

            m_notificationService.PostNotification(GothNotifications.k_shakeCamera, null, k_shakeData);
            
            var position = m_view.transform.position;
            position.z = 0.0f;
            m_audioService.Play3DSound(AudioKeys.Sfx.k_crusherLanding, position);
        }

        private void OnMovingCompleted()
        {
            m_view.OnMovingCompleted -= OnMovingCompleted;
            m_fsm.ExecuteAction(CrusherFSMDescriptor.Action.FinishMoving);
        }
    }
}
