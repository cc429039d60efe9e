/*
 * Plays the level player's animations on three Spine tracks: movement on track 0, landing and hurt
 * on track 1, and death, projectiles, celebration and level failure on track 2, with matching
 * particle effects. Awake builds a paused, endlessly looping alpha flicker that
 * TriggerInvulnerable starts and stops. CreateFX supplies the landing and lost-life particle
 * systems, using a serialised landing override when one is set.
 */
using UnityEngine;
using CoreFramework;
using DG.Tweening;

namespace Goth
{
    public class LevelPlayerView : PlayerView
    {
        private const float k_flickerDuration = 0.2f;
        private const string k_prefabPathDefaultLanding = "Prefabs/VFX/FX_Character_Lands";
        private const string k_prefabPathLostLife = "Prefabs/VFX/FX_BrokenHeart";

        [SerializeField]
        private ParticleSystem m_particleLandingOverride = default;
        [SerializeField]
        private ParticleSystem m_particleDeath = default;

        protected ParticleSystem m_particleLand = default;
        private ParticleSystem m_particleLostLife = default;

        private Sequence m_invulnerabilitySequence;

        private readonly Vector3 k_offsetLostLifeParticle = new Vector3(0, 2.5f, 0);

        private void OnDestroy()
        {
            TweenUtils.Stop(m_invulnerabilitySequence);
        }
        protected override void Awake()
        {
            // One loop hides the skeleton, waits 0.1 s, shows it, waits 0.1 s, so it blinks once
            // per 0.2 s; SetLoops(-1) repeats forever and Pause keeps it idle until
            // TriggerInvulnerable(true).
            m_invulnerabilitySequence = DOTween.Sequence();
            m_invulnerabilitySequence.AppendCallback(() =>
            {
                SetSkeletonAlpha(0);
            });
            m_invulnerabilitySequence.AppendInterval(k_flickerDuration * 0.5f);
            m_invulnerabilitySequence.AppendCallback(() =>
            {
                SetSkeletonAlpha(1);
            });
            m_invulnerabilitySequence.AppendInterval(k_flickerDuration * 0.5f);
            m_invulnerabilitySequence.SetLoops(-1);
            m_invulnerabilitySequence.Pause();

            base.Awake();
        }
        public override void TriggerSliding()
        {
            TriggerAnimation("SlipperyGround");
            m_particleTrail.Play();
        }
        public override void TriggerJump()
        {
            // Take-off replaces track 0 and Jump_Fall is queued behind it, so the character falls
            // once take-off ends.
            TriggerAnimation("Jump_TakeOff");
            // We really want to avoid doing this.
            AddAnimation("Jump_Fall");
            m_particleTrail.Stop();
        }
        public override void TriggerFalling()
        {
            TriggerAnimation("Jump_Fall");
            m_particleTrail.Stop();
        }
        public override void TriggerGrounded()
        {
            // Landing goes on track 1, layered above track 0 instead of replacing the movement
            // animation there.
            TriggerAnimation("Jump_Land", null, 1);
            m_particleLand.Play();
        }
        public override void TriggerHurt(System.Action onComplete = null)
        {
            TriggerAnimation("Hurt", onComplete, 1);
            m_particleLostLife.Play();
        }
        public override void TriggerDeath(System.Action callback = null)
        {
            base.TriggerDeath(callback);
            TriggerAnimation("Destroyed", callback, 2);
        }
        public override void TriggerWallCling()
        {
            TriggerAnimation("Wall_Stick");
            m_particleTrail.Stop();
        }
        public override void TriggerWallJump()
        {
            TriggerAnimation("Wall_Jump");
            // We really want to avoid doing this.
            AddAnimation("Jump_Fall");
        }
        public override void TriggerDoubleJump()
        {
            TriggerAnimation("Jump_Double");
            AddAnimation("Jump_Fall");
        }
        public override void TriggerProjectile(System.Action callback = null)
        {
            TriggerAnimation("Projectile", callback, 2);
        }
        public override void TriggerIdleProjectile(System.Action callback = null)
        {
            TriggerAnimation("Projectile_FromIdle", callback, 2);
        }
        public override void TriggerCelebration(System.Action callback = null)
        {
            TriggerAnimation("Celebrate_01", callback, 2);
        }
        protected override void CreateFX()
        {
            base.CreateFX();
            // A serialised landing particle takes priority; otherwise the default prefab is loaded
            // by path and instantiated under this transform.
            if (m_particleLandingOverride != null)
            {
                m_particleLand = m_particleLandingOverride;
            }
            else
            {
                GameObject go = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathDefaultLanding, transform);
                m_particleLand = go.GetComponentOrAssert<ParticleSystem>();
            }

            GameObject brokeHeart = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathLostLife, transform);
            // The broken-heart effect is always created and sits 2.5 units above the character.
            brokeHeart.transform.localPosition = k_offsetLostLifeParticle;
            m_particleLostLife = brokeHeart.GetComponentOrAssert<ParticleSystem>();
        }
        public void TriggerLevelFailed()
        {
            TriggerAnimation("Fail_Level", null, 2);
        }
        public void TriggerDeathParticle()
        {
            m_particleDeath.Play();
        }
        public void TriggerInvulnerable(bool state)
        {
            if (state)
            {
                // Restart plays the flicker from its first step, which hides the skeleton at once.
                m_invulnerabilitySequence.Restart();
            }
            else
            {
                // Pausing can leave the skeleton at alpha 0 mid-flicker, so full opacity is forced
                // afterwards.
                m_invulnerabilitySequence.Pause();
                SetSkeletonAlpha(1);
            }
        }
        public void StopInvulnerability()
        {
            TweenUtils.Stop(m_invulnerabilitySequence);
            SetSkeletonAlpha(1);
        }
        public override void Reset()
        {
            base.Reset();

            TweenUtils.Stop(m_invulnerabilitySequence);
            SetSkeletonAlpha(1);
        }
        /// <summary>
        /// Clears the Spine tracks only, without the flicker stop and alpha restore of Reset, so an
        /// already faded skeleton stays invisible.
        /// </summary>
        public void ResetSkeleton()
        {
            if (m_skeletonAnimation != null)
            {
                m_skeletonAnimation.ClearState();
            }
        }
    }
}
