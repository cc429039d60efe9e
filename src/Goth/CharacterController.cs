/*
 * Base for characters that ties a view to a Corgi Character and its Health component, copying
 * health values from CharacterData and caching services at construction. Initialise subscribes to
 * revive, death, character destruction and the success-ceremony notification; OnEntityDispose
 * unsubscribes, stops the death tween and destroys the view object. Death zeroes gravity and
 * force, turns off the collider and runs a sequence that spawns a tinted death cloud and fades the
 * skeleton out, while revive restores the stored gravity and the collider. Spine events play
 * positional sounds until the success ceremony begins.
 */
using CoreFramework;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using UnityEngine;
using Spine;

namespace Goth
{
    public abstract class CharacterController : Entity, IPausable
    {
        protected const float k_fadeDuration = 0.3f;
        protected const float k_deathSequenceDelay = 0.45f;

        private const string k_hubBoneName = "Hub";
        /// <summary>
        /// Time position in the death sequence at which the death cloud callback is inserted,
        /// separate from the fade tween.
        /// </summary>
        private const float k_delayDeathParticle = 0.2f;

        public CharacterView m_view { get; private set; }
        
        public Character m_character { get; private set; }
        public Health m_healthComponent { get; private set; }
        
        protected Collider2D m_collider { get; private set; }
        protected CorgiController m_corgiController { get; private set; }

        protected NotificationService m_notificationService { get; private set; }
        protected PooledObjectsService m_pooledObjectsService { get; private set; }
        protected GothAudioService m_audioService { get; private set; }
        protected AnalyticsService m_analyticsService { get; private set; }

        /// <summary>
        /// Rebuilt on each death, and stopped before each rebuild and on dispose, so an older
        /// sequence cannot keep fading a view that is gone.
        /// </summary>
        protected Sequence m_deathSequence;
        protected GameObject m_hubObject;

        /// <summary>
        /// Captured at construction so OnRevive can restore the gravity that death set to zero.
        /// </summary>
        private float m_initialGravityValue;

        /// <summary>
        /// Stays true until the first revive: a non-player character's first revive spawns no death
        /// cloud, but its later revives do, and so does each Player1 revive.
        /// </summary>
        private bool m_initialRevive = true;
        /// <summary>
        /// Set once the success ceremony begins and never cleared here, so from then on Spine
        /// events play no sound.
        /// </summary>
        private bool m_preventAudio = false;

        /// <summary>
        /// Subclasses can override this tint, which every death cloud spawned here uses as its
        /// particle start colour.
        /// </summary>
        protected virtual Color DeathCloudColour => ColourIdentifiers.k_deathCloudColorDefault;

        protected CharacterController(LocalDirector localDirector, CharacterView view, Character character, CharacterData data)  : base (localDirector)
        {
            m_view = view;
            // Removed again in OnEntityDispose before the view is destroyed.
            m_view.OnSpineEvent += OnSpineEvent;

            m_character = character;
            m_character.CharacterModel = m_view.gameObject;
            
            m_healthComponent = m_character.GetComponentOrAssert<Health>();
            m_healthComponent.MaximumHealth = data.m_maxHealth;
            m_healthComponent.InitialHealth = data.m_startHealth;
            m_healthComponent.DefaultHealth = data.m_defaultHealth;
            m_healthComponent.InvincibilityDuration = data.m_invincibilityDuration;

            m_corgiController = m_character.GetComponentOrAssert<CorgiController>();
            m_initialGravityValue = m_corgiController.DefaultParameters.Gravity;

            m_collider = m_character.GetComponent<Collider2D>();

            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_pooledObjectsService = GlobalDirector.Service<PooledObjectsService>();
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();

            // Null when the view has no child named exactly "Hub"; the death cloud then falls back
            // to the collider's vertical centre.
            m_hubObject = m_view.gameObject.FindChildByName(k_hubBoneName, StringComparator.Identical);
        }

        public virtual void Initialise()
        {
            StartEventListening();
        }

        public override void OnEntityDispose()
        {
            StopEventListening();

            TweenUtils.Stop(m_deathSequence);

            if (m_view != null)
            {
                m_view.OnSpineEvent -= OnSpineEvent;
                m_view.Dispose();

                Object.Destroy(m_view.gameObject);
            }

            m_view = null;

        }

        protected virtual void StartEventListening()
        {
            if (m_character != null)
            {
                // Hooks the unsubscribe to the character's destruction, so the handlers are
                // dropped even if OnEntityDispose never runs.
                m_character.OnDestroyed += StopEventListening;
            }

            if (m_healthComponent != null)
            {
                m_healthComponent.OnRevive += OnRevive;
                m_healthComponent.OnDeath += OnDeath;
            }

            m_notificationService.AddObserver(GothNotifications.k_successCeremonyMainBegan, OnSuccessCeremonyMainBegan);
        }

        protected virtual void StopEventListening()
        {
            if (m_character != null)
            {
                m_character.OnDestroyed -= StopEventListening;
            }

            if (m_healthComponent != null)
            {
                m_healthComponent.OnRevive -= OnRevive;
                m_healthComponent.OnDeath -= OnDeath;
            }

            if (m_notificationService != null)
            {
                m_notificationService.RemoveObserver(OnSuccessCeremonyMainBegan);
            }
        }

        public virtual void OnPaused()
        {
            m_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Paused);
            m_character._controller.enabled = false;
            m_view.Pause();
        }

        public virtual void OnUnpaused()
        {
            // Unpausing always sets Normal, not whatever condition the character was in before
            // pausing.
            m_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
            m_character._controller.enabled = true;
            m_view.Unpause();
        }

        protected virtual void OnDeathFadeComplete() { }

        protected virtual void OnRevive() 
        {
            m_view.OnRevive();

            m_corgiController.DefaultParameters.Gravity = m_initialGravityValue;

            m_collider.enabled = true;

            if (m_character.CharacterType == Character.CharacterTypes.Player1 || m_initialRevive == false)
            {
                PooledItem obj = m_pooledObjectsService.SpawnObject("LevelParticles", "DeathCloud", m_view.transform.position);
                var poofParticle = obj.m_gameObject.GetComponent<ParticleSystem>();
                var particleMainModule = poofParticle.main;
                particleMainModule.startColor = DeathCloudColour;
            }

            m_initialRevive = false;
        }

        protected virtual void OnDeath(Health.CauseOfDeath causeOfDeath) 
        {
            // The sequence is built and started first; the physics and view changes that follow
            // happen at once, while the fade and cloud come later on the sequence's timeline.
            ConstructDeathSequence();
            m_deathSequence.Play();

            m_collider.enabled = false;

            m_corgiController.DefaultParameters.Gravity = 0.0f;
            m_corgiController.SetForce(Vector2.zero);

            m_view.TriggerDeath();

            // Only slime deaths add a splash and a sound, and only the player's slime death logs a
            // "gap" death type.
            if (causeOfDeath == MoreMountains.CorgiEngine.Health.CauseOfDeath.Slime)
            {
                Vector3 spawnPos = m_view.transform.position;
                m_pooledObjectsService.SpawnObject("LevelParticles", "SlimeSplash", spawnPos);
                if (m_character.CharacterType == Character.CharacterTypes.Player1)
                {
                    m_analyticsService.LogParameter("deathType", "gap");
                }
                m_audioService.Play2DSound("SlimeSplash");
            }
        }

        protected virtual void ConstructDeathSequence()
        {
            TweenUtils.Stop(m_deathSequence);
            m_deathSequence = DOTween.Sequence();

            // The tween reads its current value through this captured local, so each setter step
            // stores the alpha it just applied.
            float fadeAlpha = 1.0f;
            var fadeTween = DOTween.To(()=> fadeAlpha, (alpha) =>
            {
                m_view.SetSkeletonAlpha(alpha);
                fadeAlpha = alpha;

            }, 0.0f, k_fadeDuration);
            fadeTween.OnComplete(OnDeathFadeComplete);
            fadeTween.SetDelay(k_deathSequenceDelay);
            
            m_deathSequence.Append(fadeTween);
            m_deathSequence.InsertCallback(k_delayDeathParticle, () =>
            {
                // The fallback position is half the collider height above the view's position,
                // e.g. 0.5 above for a collider 1.0 tall.
                float halfHeight = m_collider.bounds.size.y * 0.5f;
                Vector3 defaultTargetPosition = m_view.transform.position + new Vector3(0.0f, halfHeight, 0.0f);

                if (m_hubObject == null)
                {
                    PlayDeathParticle(defaultTargetPosition);
                }
                else
                {
                    PlayDeathParticle(m_hubObject.transform.position);
                }

            });
        }

        protected virtual void PlayDeathParticle(Vector3 targetPosition)
        {
            PooledItem obj = m_pooledObjectsService.SpawnObject("LevelParticles", "DeathCloud", targetPosition);
            var poofParticle = obj.m_gameObject.GetComponent<ParticleSystem>();
            var particleMainModule = poofParticle.main;
            particleMainModule.startColor = DeathCloudColour;
        }

        protected virtual void OnSpineEvent(TrackEntry trackEntry, Spine.Event spineEvent)
        {
            // Encoding of the Spine event: Int 1 asks for a sound and String names it. Any other
            // Int, or an empty name, plays nothing.
            bool audioPlay = spineEvent.Data.Int == 1;
            if (audioPlay && m_preventAudio == false && string.IsNullOrEmpty(spineEvent.Data.String) == false)
            {
                var worldPos = m_view.transform.position;
                // The z is flattened to 0 so the 3D sound sits on the gameplay plane.
                worldPos.z = 0.0f;
                m_audioService.Play3DSound(spineEvent.Data.String, worldPos);
            }
        }

        private void OnSuccessCeremonyMainBegan(Notification notification)
        {
            m_preventAudio = true;
        }
    }
}
