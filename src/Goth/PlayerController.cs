/*
 * Drives a player character in a level by turning engine events into LevelPlayerView animation
 * triggers, and by running the coin multiplier power-up, the boost object, the respawn camera and
 * death analytics. The constructor loads an audio bank named after the player type, and
 * OnEntityDispose unloads it. StartEventListening and StopEventListening subscribe to and
 * unsubscribe from five engine event types and the level-complete notification, so they have to be
 * called in pairs. Each frame, EntityUpdate reports changes in invulnerability and counts the coin
 * multiplier down. SetCoinMultiplierDuration, AddGrindCurrency, UpdateCoinMultiplier and the
 * damage handler all share the multiplier fields.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System;
using UnityEngine;
using static MoreMountains.CorgiEngine.CharacterStates;
using static MoreMountains.CorgiEngine.Health;

namespace Goth
{
    public class PlayerController : CharacterController,
        MMEventListener<MMStateChangeEvent<MovementStates>>,
        MMEventListener<MMCharacterEvent>,
        MMEventListener<MMDamageTakenEvent>,
        MMEventListener<MMWeaponShotEvent>,
        MMEventListener<MMStompEvent>
    {
        #region Private Properties & Variables

        /// <summary>
        /// The distance, in local units below the hub object, at which the double-jump particle is
        /// placed.
        /// </summary>
        private const float k_doubleJumpOffset = 1f;
        /// <summary>
        /// The factor applied to grind currency while the multiplier runs, so a pickup worth 5
        /// deposits 10.
        /// </summary>
        private const int k_coinMultiplierValue = 2;

        private BankService m_bankService = null;
        private CharacterJump m_jumpComponent = null;
        /// <summary>
        /// Last frame's invulnerability, so the view is told only when it changes rather than on
        /// every frame.
        /// </summary>
        private bool m_previouslyInvulnerable = false;

        // Power ups.
        private GameObject m_boostObject = null;

        /// <summary>
        /// Seconds of multiplier left. A value above zero means the multiplier is running;
        /// UpdateCoinMultiplier lowers it each frame.
        /// </summary>
        private float m_coinMultiplierDuration = 0f;
        /// <summary>
        /// Set once 1.25 seconds or less remain and the expire effect has started, so the effect is
        /// started once per expiry.
        /// </summary>
        private bool m_coinMultiplierExpiring = false;
        /// <summary>
        /// Whether the multiplier visual is shown, so UpdateCoinMultiplier toggles it only on
        /// transitions.
        /// </summary>
        private bool m_coinMultiplierActive = false;
        /// <summary>
        /// Created by the first call with a positive duration and then reused for later
        /// multipliers.
        /// </summary>
        private CoinMultiplierComponent m_activeCoinMultiplier = null;

        private LevelCameraController m_levelCameraController = null;
        /// <summary>
        /// Subclasses set this to false to suppress the pooled DoubleJump particle.
        /// </summary>
        protected bool m_useDefaultDoubleJumpFX = true;
        private Color m_deathCloudColour = Color.white;

        #endregion

        #region Public Properties

        // References.
        public LevelPlayerView m_view { get; private set; }

        public PlayerType m_playerType { get; private set; }
        protected override Color DeathCloudColour { get { return m_deathCloudColour; } }

        #endregion

        #region Unity Methods

        public override void EntityUpdate()
        {
            base.EntityUpdate();
            // Invulnerability is tracked only in the Normal condition, so the remembered flag
            // holds its last value while dead or respawning. The multiplier keeps updating in
            // every condition.
            if (m_character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal)
            {
                if (m_healthComponent.Invulnerable)
                {
                    // Rising edge: the view is told to start once, not on every invulnerable
                    // frame.
                    if (!m_previouslyInvulnerable)
                    {
                        m_view.TriggerInvulnerable(true);
                    }
                }
                else if (m_previouslyInvulnerable)
                {
                    m_view.TriggerInvulnerable(false);
                }

                m_previouslyInvulnerable = m_healthComponent.Invulnerable;
            }

            UpdateCoinMultiplier();
        }

        public override void OnEntityDispose()
        {
            if (m_audioService != null)
            {
                // Uses the same bank name that the constructor loaded.
                m_audioService.UnloadAudioBank(m_playerType.ToString());
            }
            base.OnEntityDispose();
        }

        #endregion

        #region Public Methods

        public PlayerController(LocalDirector localDirector, LevelPlayerView view,
            Character character, PlayerCharacterData data)
            : base(localDirector, view, character, data)
        {
            m_view = view;
            m_jumpComponent = character.GetComponentOrAssert<CharacterJump>();
            m_playerType = data.m_playerType;
            m_deathCloudColour = data.m_deathCloudColour;
            // Relies on the base constructor having set the audio service.
            m_audioService.LoadAudioBank(m_playerType.ToString());
            m_bankService = GlobalDirector.Service<BankService>();
        }

        protected override void OnDeath(CauseOfDeath causeOfDeath)
        {
            // Formats the position as x_y, so (3.5, -2) gives "3.5_-2". It is logged before base
            // death handling runs.
            string deathLocationValue = string.Format("{0}_{1}", m_view.transform.position.x, m_view.transform.position.y);
            m_analyticsService.LogParameter("deathLocation", deathLocationValue);

            base.OnDeath(causeOfDeath);
            m_view.StopInvulnerability();
        }

        protected override void PlayDeathParticle(Vector3 targetPosition)
        {
            // Ignores the target position and leaves placement to the view.
            m_view.TriggerDeathParticle();
        }

        // This is called when falling into hazards.
        public void TriggerLevelFailed()
        {
            // Removes any boost object before the view plays the level-failed sequence.
            if (m_boostObject != null)
            {
                UnityEngine.Object.Destroy(m_boostObject);
            }

            m_view.TriggerLevelFailed();
        }

        public void SetBoostObject(GameObject boostObject)
        {
            m_boostObject = boostObject;
        }

        /// <summary>
        /// Replaces the remaining time instead of adding to it, so 3 seconds left followed by a
        /// call with 10 leaves 10. The visual is built only when none exists, and a value of 0 ends
        /// the multiplier on the next update.
        /// </summary>
        public void SetCoinMultiplierDuration(float duration)
        {
            m_coinMultiplierDuration = duration;
            if (m_coinMultiplierDuration > 0f && m_activeCoinMultiplier == null)
            {
                // Attaches to the CentrePoint child when there is one, and otherwise to the view's
                // root object.
                GameObject parent = m_view.gameObject.FindChildByName("CentrePoint");
                if (parent == null)
                {
                    parent = m_view.gameObject;
                }

                GameObject multiplierObject = ResourceUtils.LoadAndInstantiateGameObject("Prefabs/PowerUps/CoinMultiplier", parent.transform);
                m_activeCoinMultiplier = multiplierObject.GetComponentOrAssert<CoinMultiplierComponent>();
                m_activeCoinMultiplier.Initialise(m_view.transform);
                m_activeCoinMultiplier.SetFollowTarget(parent.transform);
            }
        }

        public void AddGrindCurrency(int amount)
        {
            // Tests the remaining duration, not the visual's active flag, so doubling starts as
            // soon as a duration is set.
            if (m_coinMultiplierDuration > 0f)
            {
                amount *= k_coinMultiplierValue;
            }
            m_bankService.Deposit("Grind", amount, "LevelAccount");
        }

        #endregion

        #region Event Methods

        public void OnMMEvent(MMStateChangeEvent<MovementStates> characterEvent)
        {
            // Events arrive for every character, so only this view's object is handled, and none
            // while dead.
            if ((characterEvent.Target == m_view.gameObject) && m_character.ConditionState.CurrentState != CharacterStates.CharacterConditions.Dead)
            {
                switch (characterEvent.NewState)
                {
                    case MovementStates.Idle:
                        m_view.TriggerIdle();
                        break;
                    case MovementStates.Sliding:
                        m_view.TriggerSliding();
                        break;
                    case MovementStates.Walking:
                    // Walking and Running share the run animation, and Jumping and Bouncing share
                    // the jump animation.
                    case MovementStates.Running:
                        m_view.TriggerRun();
                        break;
                    case MovementStates.WallJumping:
                        m_view.TriggerWallJump();
                        break;
                    case MovementStates.Jumping:
                    case MovementStates.Bouncing:
                        m_view.TriggerJump();
                        break;
                    case MovementStates.Falling:
                        m_view.TriggerFalling();
                        break;
                    case MovementStates.WallClinging:
                        m_view.TriggerWallCling();
                        break;
                    default:
                        // Do nothing.
                        break;
                }
            }
        }

        public void OnMMEvent(MMCharacterEvent characterEvent)
        {
            MMCharacterEventTypes eventType = characterEvent.EventType;
            switch (eventType)
            {
                case MMCharacterEventTypes.Jump:
                    // Only Jump events raised while the movement state is DoubleJumping produce
                    // double-jump effects.
                    if (m_character.MovementState.CurrentState == MovementStates.DoubleJumping)
                    {
                        if (m_useDefaultDoubleJumpFX)
                        {
                            // Takes the particle from the LevelParticles pool, parents it to the
                            // hub object and places it 1 unit below.
                            GameObject particle = m_pooledObjectsService.SpawnObject("LevelParticles",
                                "DoubleJump", m_hubObject.transform);
                            particle.transform.localPosition = Vector3.down * k_doubleJumpOffset;
                        }

                        m_view.TriggerDoubleJump();
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Detaches the camera so it stays still while the hurt animation plays before respawn.
        /// </summary>
        private void PrepareRespawnCamera()
        {
            if (m_levelCameraController == null)
            {
                m_levelCameraController = GetLevelCameraController();
            }
            m_levelCameraController.RemoveTarget();
        }

        /// <summary>
        /// Respawns through the LevelManager, pans the camera to the new player's position and
        /// reattaches it as target once the pan completes.
        /// </summary>
        private void FocusRespawnCamera()
        {
            if (m_levelCameraController == null)
            {
                m_levelCameraController = GetLevelCameraController();
            }

            // respawn the player
            m_levelCameraController.RemoveTarget();
            LevelManager.Instance.SoloModeRespawn();

            // focus camera on spawn point then assign to character
            m_levelCameraController.FocusOnPosition(LevelManager.Instance.Player.transform.position,
                () => { m_levelCameraController.SetCharacterTarget(LevelManager.Instance.Player); });
        }

        /// <summary>
        /// Handles nonzero damage to this character. If it survives, the view plays hurt; when the
        /// condition is Respawn, the camera is detached now and refocused in the hurt callback. If
        /// the damage is lethal, the multiplier visual is hidden.
        /// </summary>
        public void OnMMEvent(MMDamageTakenEvent damageEvent)
        {
            if ((damageEvent.AffectedCharacter == m_character) && damageEvent.DamageCaused > 0f)
            {
                if (damageEvent.CurrentHealth > 0f)
                {
                    Action callback = null;
                    if (m_character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Respawn)
                    {
                        PrepareRespawnCamera();
                        callback = () =>
                        {
                            FocusRespawnCamera();
                        };
                    }

                    m_view.TriggerHurt(callback);
                }
                else if (m_activeCoinMultiplier != null)
                {
                    m_activeCoinMultiplier.SetActive(false);
                }
            }
        }

        public void OnMMEvent(MMWeaponShotEvent weaponShot)
        {
            if (weaponShot.Instigator == m_character.gameObject)
            {
                // Standing still uses the idle shooting animation, and any other movement state
                // uses the moving one.
                if (m_character.MovementState.CurrentState == MovementStates.Idle)
                {
                    m_view.TriggerIdleProjectile();
                }
                else
                {
                    m_view.TriggerProjectile();
                }
            }
        }

        public void OnMMEvent(MMStompEvent stompEvent)
        {
            if (stompEvent.Instigator == m_character.gameObject)
            {
                m_view.TriggerGrounded();

                //Double jump landing effect uses a proximity trigger to spawn the particles when near the ground,
                //which does not work for situations where the ground is close to the player.
                //As such spawn the particles on direct stomp.
                if (stompEvent.AffectedCharacter == null && m_jumpComponent != null && m_jumpComponent.DoubleJumping)
                {
                    // The dust particle is placed at the character's world position.
                    m_pooledObjectsService.SpawnObject("LevelParticles",
                        "DustLanding", m_character.transform.position, new Quaternion());
                }
            }
        }

        /// <summary>
        /// The base registers first. Each subscription here has a matching removal in
        /// StopEventListening.
        /// </summary>
        protected override void StartEventListening()
        {
            base.StartEventListening();
            this.MMEventStartListening<MMStateChangeEvent<MovementStates>>();
            this.MMEventStartListening<MMCharacterEvent>();
            this.MMEventStartListening<MMDamageTakenEvent>();
            this.MMEventStartListening<MMWeaponShotEvent>();
            this.MMEventStartListening<MMStompEvent>();

            if (m_notificationService != null)
            {
                // StopEventListening removes the same handler.
                m_notificationService.AddObserver(GothNotifications.k_completedLevel, OnLevelSuccess);
            }
        }

        /// <summary>
        /// Mirrors StartEventListening, so a listener left registered after disposal is avoided
        /// only when both are called.
        /// </summary>
        protected override void StopEventListening()
        {
            base.StopEventListening();
            this.MMEventStopListening<MMStateChangeEvent<MovementStates>>();
            this.MMEventStopListening<MMCharacterEvent>();
            this.MMEventStopListening<MMDamageTakenEvent>();
            this.MMEventStopListening<MMWeaponShotEvent>();
            this.MMEventStopListening<MMStompEvent>();

            if (m_notificationService != null)
            {
                m_notificationService.RemoveObserver(OnLevelSuccess);
            }
        }

        protected override void OnDeathFadeComplete()
        {
            // Restore skeleton visual for future respawn.
            m_view.ResetSkeleton();

            // Posted once the death fade finishes, after the skeleton is reset.
            m_notificationService.PostNotification(new Notification(GothNotifications.k_playerKilled, this, null));
        }

        private void OnLevelSuccess(Notification notification)
        {
            m_view.TriggerCelebration();
        }

        /// <summary>
        /// Trace for a duration of 2: the first frame shows the visual; once about 0.75 seconds
        /// have passed and 1.25 or less remain, the expire effect starts once; a new duration above
        /// 1.25 clears expiring so the effect can play again; at zero or below the visual is hidden
        /// and both flags reset. A positive duration is set only through SetCoinMultiplierDuration,
        /// which ensures the visual exists.
        /// </summary>
        private void UpdateCoinMultiplier()
        {
            if (m_coinMultiplierDuration > 0f)
            {
                if (!m_coinMultiplierActive)
                {
                    m_coinMultiplierActive = true;
                    m_coinMultiplierExpiring = false;
                    m_activeCoinMultiplier.SetActive(true);
                }

                if (m_coinMultiplierExpiring)
                {
                    if (m_coinMultiplierDuration > 1.25f)
                    {
                        m_coinMultiplierExpiring = false;
                    }
                }
                else
                {
                    if (m_coinMultiplierDuration <= 1.25f)
                    {
                        m_coinMultiplierExpiring = true;
                        m_activeCoinMultiplier.StartExpireEffect();
                    }
                }

                // The decrement comes after the checks, so the value can end slightly below zero,
                // which still counts as ended.
                m_coinMultiplierDuration -= Time.deltaTime;
            }
            else if (m_coinMultiplierActive)
            {
                m_coinMultiplierActive = false;
                m_coinMultiplierExpiring = false;
                m_activeCoinMultiplier.SetActive(false);
            }
        }

        private LevelCameraController GetLevelCameraController()
        {
            // Callers cache the result in m_levelCameraController.
            return m_character.GetLevelCameraController();
        }

        #endregion
    }
}
