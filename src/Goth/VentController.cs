/*
 * Runs a vent through Inactive, an initial delay, Charging and Active. The view shows each phase,
 * and a looping sound plays while the vent is active. Continuous vents start on Initialise and
 * cycle by themselves using the inactive, charge and active times. Triggered vents charge on
 * OnTriggered and return to Inactive through Reset. Each timed state stores how far a frame
 * overshot its duration in m_timeOverflow, and the next state's start time is set back by that
 * amount so the cycle does not drift with frame timing. Completing the level stops the machine,
 * and disposal removes the callbacks registered in the constructor.
 */
using CoreFramework;
using System;
using UnityEngine;

namespace Goth
{
    public class VentController : ObstacleController
    {
        protected ObstacleImportData m_importData { get; private set; }
        protected AudioAdapter m_loopingAudio = null;
        private NotificationService m_notificationService = null;

        private sealed class VentFSMDescriptor : FSMDescriptor
        {
            public enum State
            {
                Inactive,
                InitialDelay,
                Charging,
                Active
            }

            public enum Action
            {
                Charge,
                Activate,
                Deactivate,
                Reset
            }

            public VentFSMDescriptor()
            {
                // Charge moves the vent from Inactive to InitialDelay and then to Charging. Active
                // is left either by Deactivate at the end of its time or by Reset.
                AddTransitionInfo(Action.Charge, State.Inactive, State.InitialDelay);
                AddTransitionInfo(Action.Charge, State.InitialDelay, State.Charging);
                AddTransitionInfo(Action.Activate, State.Charging, State.Active);
                AddTransitionInfo(Action.Deactivate, State.Active, State.Inactive);
                AddTransitionInfo(Action.Reset, State.Charging, State.Inactive);
                AddTransitionInfo(Action.Reset, State.Active, State.Inactive);
            }
        };

        private FSM<VentFSMDescriptor> m_fsm = null;
        private VentView m_view = null;
        /// <summary>
        /// Stays true until a continuous vent first charges. While it is true the initial delay
        /// applies, so continuous vents wait m_initialDelay only on their first cycle.
        /// </summary>
        private bool m_startup = true;

        private float m_timeStartedCharging = 0.0f;
        private float m_timeEnteredInitialDelay = 0.0f;
        private float m_timeBecameActive = 0.0f;
        private float m_timeBecameInactive = 0.0f;
        /// <summary>
        /// Seconds that a state ran past its duration, carried into the next state's start time.
        /// </summary>
        private float m_timeOverflow = 0.0f;

        public VentController(LocalDirector localDirector, VentView view, ObstacleImportData importData, ObstacleData obstacleData)
            : base(localDirector, view, importData, obstacleData)
        {
            m_view = view;
            m_importData = importData;

            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_notificationService.AddObserver(GothNotifications.k_completedLevel, OnLevelCompleted);
            m_audioService.OnAudioPaused += OnAudioPaused;
            m_audioService.OnAudioResume += OnAudioResumed;

            m_fsm = new FSM<VentFSMDescriptor>();
            m_fsm.AddStateBinding(VentFSMDescriptor.State.Inactive, StartInactiveState, UpdateInactiveState, null);
            m_fsm.AddStateBinding(VentFSMDescriptor.State.InitialDelay, StartInitialDelayState, UpdateInitialDelayState, null);
            m_fsm.AddStateBinding(VentFSMDescriptor.State.Charging, StartChargingState, UpdateChargingState, null);
            m_fsm.AddStateBinding(VentFSMDescriptor.State.Active, StartActiveState, UpdateActiveState, StopActiveState);
        }

        public override void Initialise()
        {
            m_fsm.Start(VentFSMDescriptor.State.Inactive);

            // Continuous vents begin charging immediately. Triggered ones wait in Inactive.
            if (m_importData.m_behaviour == ObstacleBehaviour.Continuous)
            {
                OnTriggered();
            }
        }

        public void OnTriggered()
        {
            if (m_fsm.IsInState(VentFSMDescriptor.State.Inactive))
            {
                m_fsm.ExecuteAction(VentFSMDescriptor.Action.Charge);
            }
        }

        public void Reset()
        {
            // Only triggered vents are reset, so a continuous vent keeps cycling through a
            // respawn.
            if (!m_fsm.IsInState(VentFSMDescriptor.State.Inactive) && m_importData.m_behaviour == ObstacleBehaviour.Triggered)
            {
                m_view.SetActive(false);
                m_fsm.ExecuteAction(VentFSMDescriptor.Action.Reset);
            }
        }

        public override void EntityUpdate()
        {
            m_fsm.UpdateFSM();
        }

        public override void OnEntityDispose()
        {
            // audio callbacks
            if (m_audioService != null)
            {
                m_audioService.OnAudioPaused -= OnAudioPaused;
                m_audioService.OnAudioResume -= OnAudioResumed;
            }

            // notification callbacks
            if (m_notificationService != null)
            {
                m_notificationService.RemoveObserver(OnLevelCompleted);
            }

            base.OnEntityDispose();
        }

        /// <summary>
        /// Virtual so that subclasses can change the sound. The returned adapter is kept so the
        /// sound can later be stopped, muted and unmuted.
        /// </summary>
        protected virtual void PlaySfx()
        {
            Vector3 position = m_view.transform.position;
            position.z = 0;
            m_loopingAudio = m_audioService.Play3DSound("FlameVentOn", position);
        }

        protected virtual void StopSfx()
        {
            // Null until the first activation.
            if (m_loopingAudio != null)
            {
                m_loopingAudio.Stop();
            }
        }

        private void StartInactiveState()
        {
            m_view.SetActive(false);
            // Set back by the overflow from Active, so the inactive period counts from the moment
            // the active time actually ran out.
            m_timeBecameInactive = Time.time - m_timeOverflow;
        }

        private void UpdateInactiveState()
        {
            // A triggered vent, or a vent with no inactive time, stays here until OnTriggered is
            // called.
            if (m_importData.m_behaviour == ObstacleBehaviour.Continuous && m_importData.m_inactiveTime > 0.0f)
            {
                float timeSinceStateChange = Time.time - m_timeBecameInactive;
                if (timeSinceStateChange >= m_importData.m_inactiveTime)
                {
                    // Example: with an inactiveTime of 2 and this update arriving 2.03 s after
                    // entry, the overflow is 0.03, so charging counts as having started 0.03 s
                    // ago.
                    m_timeOverflow = timeSinceStateChange - m_importData.m_inactiveTime;
                    m_fsm.ExecuteAction(VentFSMDescriptor.Action.Charge);
                }
            }
        }

        private void StartInitialDelayState()
        {
            // After a continuous vent's first charge, this state passes straight through and keeps
            // the existing overflow for Charging.
            if (m_importData.m_initialDelay == 0.0f || !m_startup)
            {
                m_fsm.ExecuteAction(VentFSMDescriptor.Action.Charge);
            }
            else
            {
                m_timeEnteredInitialDelay = Time.time - m_timeOverflow;
            }
        }

        private void UpdateInitialDelayState()
        {
            float timeSinceStateChange = Time.time - m_timeEnteredInitialDelay;
            if (timeSinceStateChange >= m_importData.m_initialDelay)
            {
                m_timeOverflow = timeSinceStateChange - m_importData.m_initialDelay;
                m_fsm.ExecuteAction(VentFSMDescriptor.Action.Charge);
            }
        }

        private void StartChargingState()
        {
            if (m_importData.m_behaviour == ObstacleBehaviour.Continuous)
            {
                // Triggered vents never clear m_startup, so every trigger waits the full initial
                // delay.
                m_startup = false;
            }

            m_timeStartedCharging = Time.time - m_timeOverflow;
            m_view.SetCharging(true);
        }

        private void UpdateChargingState()
        {
            float timeSinceStateChange = Time.time - m_timeStartedCharging;
            if (timeSinceStateChange >= m_importData.m_chargeTime)
            {
                m_timeOverflow = timeSinceStateChange - m_importData.m_chargeTime;
                m_view.SetCharging(false);
                m_fsm.ExecuteAction(VentFSMDescriptor.Action.Activate);
            }
        }

        private void StartActiveState()
        {
            m_view.SetActive(true);
            m_timeBecameActive = Time.time - m_timeOverflow;

            PlaySfx();
        }

        private void StopActiveState()
        {
            StopSfx();
        }

        private void UpdateActiveState()
        {
            // With no active time, the vent stays active until Reset or until the level is
            // completed.
            if (m_importData.m_activeTime > 0.0f)
            {
                float timeSinceStateChange = Time.time - m_timeBecameActive;
                if (timeSinceStateChange >= m_importData.m_activeTime)
                {
                    m_timeOverflow = timeSinceStateChange - m_importData.m_activeTime;
                    m_fsm.ExecuteAction(VentFSMDescriptor.Action.Deactivate);
                }
            }
        }

        private void OnAudioPaused()
        {
            if (m_loopingAudio != null)
            {
                // Mutes instead of stopping, so the loop can carry on once audio resumes.
                m_loopingAudio.Mute();
            }
        }

        private void OnAudioResumed()
        {
            if (m_loopingAudio != null)
            {
                m_loopingAudio.Unmute();
            }
        }

        private void OnLevelCompleted(Notification notification)
        {
            // The view is hidden and the sound stopped directly here, because the machine is
            // stopped instead of being moved to Inactive.
            m_fsm.Stop();
            m_view.SetActive(false);
            StopSfx();
        }
    }
}
