/*
 * Controls a thrown hand that flies out from the spawn point, damages enemies and picks up
 * collectibles, then is pulled back to a follow transform before it returns to the pool. In Fired,
 * a move tween runs, and its end or any hit requests Reload. In Reloading, the hand is pulled home
 * and Idle is requested once it is near. While the hand is out, the weapon's ability is blocked
 * and a looping throw sound follows it; the audio service's pause and resume events mute and
 * unmute that sound.
 */
using CoreFramework;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public sealed class HankHandController : ProjectileController
    {
        private const float k_throwTime = 1.5f;
        private const float k_timeToAttract = 3.0f;
        /// <summary>
        /// Serves as both the peak step per update of the return pull and the distance from the
        /// follow transform at which the hand counts as collected.
        /// </summary>
        private const float k_reloadMagnitude = 1.0f;

        private NotificationService m_notificationService = null;
        private GothHandleWeapon m_handleWeapon = null;
        private PooledObjectsService m_pooledObjectsService = null;
        private GothAudioService m_audioService = null;
        private AudioAdapter m_handThrowLoopAudio = null;

        private Transform m_followParent = null;
        private Tweener m_translateTween = null;
        private string m_hitParticle = string.Empty;

        private Vector3 m_throwOffset = Vector3.zero;

        public HankHandController(LocalDirector localDirector, HankHandView view, GothHandleWeapon handleWeapon) : base(localDirector, view)
        {
            m_view = view;
            m_handleWeapon = handleWeapon;

            // Damage whatever it touches
            var damageOnTouch = m_view.GetComponentOrAssert<DamageOnTouch>();
            // Touch damage can end the throw at any time; TriggerHit itself ignores touches made
            // while the hand is returning.
            damageOnTouch.OnStartTouch += TriggerHit;
        }

        public HankHandView m_view { get; private set; }

        public void Initialise(PooledItem pooledItem, Character character, float throwDistance, Transform followParent, string hitParticle)
        {
            m_throwOffset = Vector3.right * throwDistance;

            m_followParent = followParent;
            m_hitParticle = hitParticle;

            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            // OnEntityDispose removes these handlers and also stops the loop sound and the move
            // tween.
            m_audioService.OnAudioPaused += OnAudioPaused;
            m_audioService.OnAudioResume += OnAudioResume;
            m_pooledObjectsService = GlobalDirector.Service<PooledObjectsService>();
            m_notificationService = GlobalDirector.Service<NotificationService>();

            Initialise(pooledItem, character);
        }

        public override void OnEntityDispose()
        {
            if (m_handThrowLoopAudio != null)
            {
                m_handThrowLoopAudio.Stop();
                m_handThrowLoopAudio = null;
            }

            if (m_audioService != null)
            {
                m_audioService.OnAudioPaused -= OnAudioPaused;
                m_audioService.OnAudioResume -= OnAudioResume;
                m_audioService = null;
            }

            TweenUtils.Stop(m_translateTween);
        }

        protected override void StartReadyState()
        {
            // Ready is entered after Initialise and again after every return, so listeners get
            // this each time the hand is available.
            m_notificationService.PostNotification(GothNotifications.k_weaponReload);
        }

        protected override void StartFiredState()
        {
            // Don't check for collisions until the Hand has been fired
            m_view.OnTriggered += OnTriggerEnter2D;

            m_analyticsService.IncreaseParamCount("projectilesUsed", 1);

            m_handleWeapon.PermitAbility(false);
            SetFaceDirection(m_character.IsFacingRight);

            // Fired away from our Character so don't need to re-check 'isFacingRight' after this value has been set
            float faceDirection = m_character.IsFacingRight ? 1.0f : -1.0f;
            // For example, a spawn of (2,0,0), throwDistance 5 and facing left give a target of
            // (-3,0,0), which is reached after 1.5 seconds.
            Vector3 throwTarget = m_spawnPosition + (m_throwOffset * faceDirection);

            m_translateTween = m_view.transform.DOMove(throwTarget, k_throwTime);
            m_translateTween.SetEase(Ease.OutCubic);
            m_translateTween.OnComplete(() => m_fsm.ExecuteAction<ProjectileControllerFSMDescriptor.Action>(ProjectileControllerFSMDescriptor.Action.Reload));
            m_translateTween.Play();

            // The null check keeps the loop to a single instance; the field is cleared when the
            // hand is collected or disposed.
            if (m_handThrowLoopAudio == null)
            {
                m_handThrowLoopAudio = m_audioService.Play3DSound("HankHandThrowLoop", GetAudioPosition(), audioGroup: GothAudioService.AudioGroup.Positional);
            }
        }

        protected override void UpdateFiredState()
        {
            UpdateThrowAudioPosition();
        }

        protected override void StopFiredState()
        {
            // Kills the outward move when a hit ends the throw early, so it cannot fight the
            // return pull.
            TweenUtils.Stop(m_translateTween);
        }

        protected override void StartReloadingState()
        {           
            var progress = 0.0f;            
            // Progress climbs linearly from 0 to 1 over 3 seconds. Each tween update moves the
            // hand at most that many units toward the follow transform, so the pull starts gently
            // and speeds up; halfway through, for example, a step covers up to 0.5 units.
            m_translateTween = DOTween.To(() => progress, newProgress => m_view.transform.position =
                    Vector3.MoveTowards(m_view.transform.position, m_followParent.position, newProgress), k_reloadMagnitude, k_timeToAttract)
                .SetEase(Ease.Linear)
                .OnComplete(() => m_fsm.ExecuteAction<ProjectileControllerFSMDescriptor.Action>(ProjectileControllerFSMDescriptor.Action.Idle));

            SetFaceDirection(m_character.IsFacingRight);
        }

        protected override void UpdateReloadingState()
        {
            UpdateThrowAudioPosition();

            // Ends the return as soon as the hand is within 1 unit, which can be before the tween
            // completes; the Idle action then leads through StopReloadingState.
            if ((m_view.transform.position - m_followParent.position).magnitude < k_reloadMagnitude)
            {
                m_fsm.ExecuteAction<ProjectileControllerFSMDescriptor.Action>(ProjectileControllerFSMDescriptor.Action.Idle);
            }
        }

        protected override void StopReloadingState()
        {
            // The base deactivates and pools the object and calls the reload callback before the
            // hand's own cleanup below.
            base.StopReloadingState();
            m_view.OnTriggered -= OnTriggerEnter2D;

            TweenUtils.Stop(m_translateTween);
            if (m_handThrowLoopAudio != null)
            {
                m_handThrowLoopAudio.Stop();
                m_handThrowLoopAudio = null;
            }

            m_audioService.Play3DSound("HankHandCollect", GetAudioPosition(), audioGroup: GothAudioService.AudioGroup.Positional);
            m_handleWeapon.PermitAbility(true);
        }

        /// <summary>
        /// Replaces the base layer check. Enemies end the throw, collectibles are picked up without
        /// stopping it, and other layers are ignored.
        /// </summary>
        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            // Check for hit target
            if (collision.gameObject.layer == GothIdentifiers.k_layerEnemy)
            {
                TriggerHit();
            }

            // Magic attraction movement
            else if (collision.gameObject.layer == GothIdentifiers.k_layerCollectibles)
            {
                var pickableItem = collision.gameObject.GetComponent<PickableItem>();
                if (pickableItem != null)
                {
                    pickableItem.PickItem(true);
                }
            }
        }

        /// <summary>
        /// Shared by touch damage and enemy triggers. It is ignored while Reloading, so contacts on
        /// the way home neither spawn particles nor repeat the action.
        /// </summary>
        private void TriggerHit()
        {
            // Damaged something
            if (m_fsm.IsInState(ProjectileControllerFSMDescriptor.State.Reloading))
                return;

            if (!string.IsNullOrEmpty(m_hitParticle))
            {
                m_pooledObjectsService.SpawnObject("LevelParticles", m_hitParticle, m_view.transform.position);
            }

            m_fsm.ExecuteAction<ProjectileControllerFSMDescriptor.Action>(ProjectileControllerFSMDescriptor.Action.Reload);
        }

        private void OnAudioPaused()
        {
            if (m_handThrowLoopAudio != null)
            {
                m_handThrowLoopAudio.Mute();
            }
        }

        private void OnAudioResume()
        {
            if (m_handThrowLoopAudio != null)
            {
                m_handThrowLoopAudio.Unmute();
            }
        }

        private Vector3 GetAudioPosition()
        {
            var position = m_view.transform.position;
            // Flattens depth so the sound sits on the z = 0 plane whatever the hand's z is.
            position.z = 0f;

            return position;
        }

        private void UpdateThrowAudioPosition()
        {
            if (m_handThrowLoopAudio != null)
            {
                m_handThrowLoopAudio.SetPosition(GetAudioPosition());
            }
        }
    }
}
