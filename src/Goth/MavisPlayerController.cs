/*
 * Replaces the player death sequence for Mavis: after a delay the skeleton fades out, the death
 * particle plays as the fade starts, and when it ends the skeleton is cleared, the bat effect
 * shown and a sound played.
 */
using UnityEngine;
using CoreFramework;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using DG.Tweening;

namespace Goth
{
    public sealed class MavisPlayerController : PlayerController
    {
        private const float k_batVfxDuration = 1.30f;

        private MavisPlayerView m_view;

        public MavisPlayerController(LocalDirector localDirector, MavisPlayerView view, Character character, PlayerCharacterData data) : base(localDirector, view, character, data)
        {
            m_view = view;
        }
        protected override void ConstructDeathSequence()
        {
            // Any earlier death sequence is stopped before a new one is built and stored in
            // m_deathSequence.
            TweenUtils.Stop(m_deathSequence);
            m_deathSequence = DOTween.Sequence();

            float fadeAlpha = 1.0f;
            // fadeAlpha carries the tween's current value between getter and setter, going from 1
            // to 0 over k_fadeDuration.
            var skeletonFadeTwn = DOTween.To(() => fadeAlpha, (alpha) =>
            {
                m_view.SetSkeletonAlpha(alpha);
                fadeAlpha = alpha;
            }, 0, k_fadeDuration).SetDelay(k_deathSequenceDelay).OnStart(() =>
            {
                // trigger the particle death particle, offset it on its height.
                float particleOffset = m_collider.bounds.size.y * 0.5f;
                Vector3 offsetPos = m_view.transform.position + new Vector3(0, particleOffset, 0);
                // With a hub object the particle plays at its position, otherwise at the view
                // position raised by half the collider height.
                if (m_hubObject == null)
                {
                    PlayDeathParticle(offsetPos);
                }
                else
                {
                    PlayDeathParticle(m_hubObject.transform.position);
                }

            }).OnComplete(() =>
            {
                m_view.ResetSkeleton();
                m_view.TriggerBatVfx();

                // trigger audio event here.
                m_audioService.Play2DSound("FadingPlatformBreak");

            });
            m_deathSequence.Append(skeletonFadeTwn);

            // Tweens an unused local from 0 to 0, so this step is only a 1.3 s timer whose
            // completion calls OnDeathFadeComplete.
            float delay = 0;
            var batVfxDelay = DOTween.To(() => delay, x => delay = x, 0, k_batVfxDuration).OnComplete(OnDeathFadeComplete);
            m_deathSequence.Append(batVfxDelay);
        }
    }
}
