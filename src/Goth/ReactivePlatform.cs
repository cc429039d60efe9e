/*
 * Base behaviour for level platforms that react when the player lands on them or when something
 * triggers them. A small state machine moves each platform from Initialising to Idle to Reacting
 * to Hidden and back to Idle, and subclasses override the enter hooks to add their own effects.
 * Initialise must run before the first Update, which drives the machine every frame. Revives from
 * an auto-respawner or from the player-revived notification put the platform back into its initial
 * active or inactive state.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace Goth
{
    public class ReactivePlatform : MonoBehaviour, ITriggerable
    {
        /// <summary>
        /// Visible platforms are toggled on and off by OnTriggered; React platforms are made to
        /// react by it.
        /// </summary>
        public enum StateType
        {
            Visible,
            React
        }
        private const float k_defaultTimeBeforeReact = 0.2f;
        /// <summary>
        /// Seconds a platform stays hidden before it returns to idle.
        /// </summary>
        private const float k_timeBeforeReset = 10f;
        /// <summary>
        /// How far below the platform's top edge the player's feet may be and still count as
        /// landing.
        /// </summary>
        private const float k_errorMargin = 0.05f;

        protected Vector3 m_initialPosition = Vector3.zero;
        protected float m_timerReact = 0.0f;
        protected Collider2D m_collider2D = null;
        protected FSM<ReactivePlatformFSM> m_fsm = null;
        protected float m_timeBeforeReact = k_defaultTimeBeforeReact;
        protected SpriteRenderer[] m_sprites = null;
        /// <summary>
        /// Static, so it is fetched once and then shared by every platform.
        /// </summary>
        protected static GothAudioService m_audioService = null;
        protected PooledObjectsService m_pooledObjectsService = null;
        private float m_timerReset = 0.0f;
        private float m_platformTopY = 0.0f;
        private GothAutoRespawner m_autoRespawn = null;
        private bool m_initiallyActive = true;
        private StateType m_stateType = StateType.Visible;
        private NotificationService m_notificationService;
        /// <summary>
        /// Number of idle entries that skip the appearing effect and sound; Initialise sets it to 0
        /// for the Reactive type.
        /// </summary>
        private int m_initialIdle = 3;

        private ReactivePlatformImportData m_platformData = null;

        protected sealed class ReactivePlatformFSM : FSMDescriptor
        {
            public enum Action
            {
                Idle,
                React,
                Hide
            }

            public enum State
            {
                Initialising,
                Idle,
                Reacting,
                Hidden
            }

            /// <summary>
            /// Idle can be reached from every state, React only from Idle, and Hide from Idle or
            /// Reacting.
            /// </summary>
            public ReactivePlatformFSM()
            {
                AddTransitionInfo(Action.Idle, State.Initialising, State.Idle);
                AddTransitionInfo(Action.Idle, State.Reacting, State.Idle);
                AddTransitionInfo(Action.Idle, State.Hidden, State.Idle);
                AddTransitionInfo(Action.Idle, State.Idle, State.Idle);
                AddTransitionInfo(Action.React, State.Idle, State.Reacting);
                AddTransitionInfo(Action.Hide, State.Idle, State.Hidden);
                AddTransitionInfo(Action.Hide, State.Reacting, State.Hidden);
            }
        }

        /// <summary>
        /// Detaches from the respawner and the notification service, so neither calls back into a
        /// destroyed platform, then lets subclasses clean up.
        /// </summary>
        private void OnDestroy()
        {
            if (m_autoRespawn != null)
            {
                m_autoRespawn.OnRevive -= OnRevive;
                m_autoRespawn = null;
            }
            
            if (m_fsm != null)
            {
                m_fsm.Stop();
                m_fsm = null;
            }

            if(m_notificationService != null)
            {
                m_notificationService.RemoveObserver(OnReviveNotification);
            }
            
            OnDestroyInternal();
        }

        private void Update()
        {
            m_fsm.UpdateFSM();
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            OnPlatformTouched(collider);
        }

        private void OnTriggerStay2D(Collider2D collider)
        {
            OnPlatformTouched(collider);
        }

        // ITriggerable
        public virtual void OnTriggered()
        {
            // A Visible platform flips its own active flag and, when switched on, is forced back
            // to idle. A React platform instead starts reacting unless it is already reacting.
            if(m_stateType == StateType.Visible)
            {
                // Toggle visibility
                gameObject.SetActive(!gameObject.activeSelf);

                if(gameObject.activeSelf)
                {
                    m_fsm.ExecuteAction(ReactivePlatformFSM.Action.Idle);
                    
                    // need to reset the Z position because of a bug in
                    // the player controller that incorrectly sets it.
                    var pos = transform.position;
                    pos.z = 0.0f;
                    transform.position = pos;
                }
            }
            else if (m_fsm.GetCurrentState() != (int)ReactivePlatformFSM.State.Reacting)
            {
                m_fsm.ExecuteAction(ReactivePlatformFSM.Action.React);
            }
        }

        public void Initialise(LocalDirector localDirector, ReactivePlatformImportData platformData)
        {
            m_platformData = platformData;

            // "Off" only records that the platform should be inactive after a revive; the platform
            // is not deactivated here.
            if(platformData.m_state == "Off")
            {
                m_initiallyActive = false;
            }

            if(platformData.m_reactiveType == ReactivePlatformType.Reactive)
            {
                m_initialIdle = 0;
            }

            m_stateType = platformData.m_stateType;
            m_collider2D = GetComponent<Collider2D>();
            // World position captured at setup, which GothFallingPlatform restores on every idle
            // entry.
            m_initialPosition = transform.position;
            m_timerReact = m_timeBeforeReact;
            m_pooledObjectsService = GlobalDirector.Service<PooledObjectsService>();

            if(m_audioService == null)
            {
                m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            }

            m_autoRespawn = GetComponent<GothAutoRespawner>();

            if (m_autoRespawn != null)
            {
                m_autoRespawn.OnRevive += OnRevive;
            }
            
            // Caches the renderers that exist now, so later SetSpritesVisible calls affect only
            // these.
            m_sprites = gameObject.GetComponentsInChildren<SpriteRenderer>();
            m_fsm = new FSM<ReactivePlatformFSM>();

            m_fsm.AddStateBinding(ReactivePlatformFSM.State.Initialising, OnInitializationEnter, OnInitializationUpdate, null);
            m_fsm.AddStateBinding(ReactivePlatformFSM.State.Idle, OnIdleEnter, null, null);
            m_fsm.AddStateBinding(ReactivePlatformFSM.State.Reacting, OnReactEnter, OnReactUpdate, null);
            m_fsm.AddStateBinding(ReactivePlatformFSM.State.Hidden, OnHiddenEnter, OnHiddenUpdate, null);
            // OnInitializationUpdate requests Idle on the first update, so the first idle entry
            // happens in the first frame after setup.
            m_fsm.Start(ReactivePlatformFSM.State.Initialising);

            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_notificationService.AddObserver(GothNotifications.k_playerRevived, OnReviveNotification);
        }

        protected virtual void OnInitializationEnter() { }

        protected virtual void OnInitializationUpdate()
        {
            m_fsm.ExecuteAction(ReactivePlatformFSM.Action.Idle);
        }

        protected virtual void OnIdleEnter()
        {
            // With the default count of 3, the first three idle entries only count down 3, 2, 1,
            // 0. From the fourth on, each one spawns the pooled appearing effect and plays the
            // sound.
            if (m_initialIdle == 0)
            {
                m_pooledObjectsService.SpawnObject("LevelParticles", "PlatformAppearing", gameObject.transform.position, default(Quaternion));
                m_audioService.Play3DSound("SmokePuffSfx", transform.position, 0);
            }
            else
            {
                m_initialIdle--;
            }
        }

        protected virtual void OnReactEnter() { }

        protected virtual void OnReactUpdate() { }

        protected virtual void OnHiddenEnter()
        {
            // Stamps the hide time for OnHiddenUpdate, and disables the collider so the player
            // neither stands on the hidden platform nor triggers it.
            m_timerReset = Time.time;
            m_collider2D.enabled = false;
        }

        protected void OnHiddenUpdate()
        {
            var timeInHidden = Time.time - m_timerReset;

            // For example, hidden at t = 30 s, it returns to idle on the first update at or after
            // t = 40 s.
            if (timeInHidden >= k_timeBeforeReset)
            {
                m_fsm.ExecuteAction(ReactivePlatformFSM.Action.Idle);
            }
        }

        protected virtual void OnRevive()
        {
            // Acts only when the current active flag differs from the initial one, and then reuses
            // OnTriggered. For a React-type platform, that call starts a reaction instead of
            // toggling.
            if(gameObject.activeSelf != m_initiallyActive)
            {
                OnTriggered();
            }
        }

        protected virtual void OnDestroyInternal() { }

        protected void SetSpritesVisible(bool visible)
        {
            foreach (var sprite in m_sprites)
            {
                sprite.enabled = visible;
            }
        }

        /// <summary>
        /// Called from both trigger enter and stay, so a player who first touches the side and then
        /// settles on top still sets the platform off.
        /// </summary>
        private void OnPlatformTouched(Collider2D collider)
        {
            if(collider.CompareTag("Player"))
            {
                var player = collider.GetComponent<CorgiController>();

                if(player != null)
                {
                    // Uses the collider's top edge, or the transform's y when there is no
                    // collider.
                    m_platformTopY = m_collider2D != null ? m_collider2D.bounds.max.y : transform.position.y;

                    // For example, with the top at 5.0, a player bottom of 4.96 counts as landed
                    // (the limit is 4.95) but 4.90 does not; the platform must also be idle.
                    if (player.ColliderBottomPosition.y >= m_platformTopY - k_errorMargin && m_fsm.IsInState(ReactivePlatformFSM.State.Idle))
                    {
                        // Requires the player to be falling or at rest, so jumping up through the
                        // platform does not set it off.
                        if (player.Speed.y <= 0.0f)
                        {
                            m_fsm.ExecuteAction(ReactivePlatformFSM.Action.React);
                        }
                    }
                }
            }
        }

        private void OnReviveNotification(Notification notification)
        {
            OnRevive();

            // Most platforms react to only the first revive and then stop listening. Moving
            // platforms that do not ignore checkpoint areas keep reacting to every revive.
            if(m_platformData.m_reactiveType != ReactivePlatformType.Moving || m_platformData.m_ignoreCheckpointAreas)
            {
                m_notificationService.RemoveObserver(OnReviveNotification);
            }
        }
    }
}
