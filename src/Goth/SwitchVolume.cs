/*
 * A trigger volume that acts as a switch: each trigger clicks and toggles the state component
 * between active and inactive. With a positive timer, Update counts down while the switch is
 * active and switches it back when the timer ends. No trigger is accepted during the countdown,
 * and a one-off switch accepts only one until revived. When the respawner revives, an active
 * switch resets to inactive and its trigger flag is cleared.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public sealed class SwitchVolume : TriggerVolume
    {
        private const string k_stateActive = "active";
        private const string k_stateInactive = "inactive";

        [SerializeField] private StateComponent m_stateComponent = null;

        private GothAutoRespawner m_respawnComponent = null;
        private GothAudioService m_audioService = null;
        private float m_activeTimer = 0;
        private bool m_oneOff = false;
        private bool m_triggered = false;
        private bool m_active = false;
        private float m_currentTimer = 0;


        public void Awake()
        {
            // Awake subscribes to the revive event, so the object must carry a GothAutoRespawner.
            m_stateComponent.SetState(k_stateInactive);
            m_respawnComponent = gameObject.GetComponentOrAssert<GothAutoRespawner>();
            m_respawnComponent.OnRevive += OnRevive;
        }

        public void Update()
        {
            // A zero timer means the switch stays active until it is triggered again.
            if (m_active && m_currentTimer > 0)
            {
                m_currentTimer -= Time.deltaTime;
                if (m_currentTimer <= 0)
                {
                    m_currentTimer = 0;
                    ToggleActive();
                }
            }
        }

        public void OnDestroy()
        {
            m_respawnComponent.OnRevive -= OnRevive;
        }

        public void Initialise(bool oneOff, float timer)
        {
            m_oneOff = oneOff;
            m_activeTimer = timer;

            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
        }

        protected override bool CanTrigger()
        {
            // Example: with timer 3, a trigger keeps the switch active for 3 seconds, and it
            // refuses triggers until Update sets the timer back to 0.
            return m_currentTimer == 0 && (!m_oneOff || !m_triggered);
        }

        protected override void OnTriggered()
        {
            m_triggered = true;
            m_audioService.Play2DSound("SwitchClick");
            ToggleActive();
        }

        private void ToggleActive()
        {
            m_active = !m_active;

            if (m_active)
            {
                m_currentTimer = m_activeTimer;
            }
            m_stateComponent.SetState(m_active ? k_stateActive : k_stateInactive);
        }

        private void OnRevive()
        {
            if (m_active)
            {
                m_currentTimer = 0;
                ToggleActive();
                TriggerOnCamera();
                TriggerOnJump();
                m_triggered = false;
            }
        }
    }
}
