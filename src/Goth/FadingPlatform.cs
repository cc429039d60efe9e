/*
 * A reactive platform that fades out when it reacts. It spawns a pooled fade effect, hides its
 * idle particles, plays a break sound, tweens every sprite's alpha down over m_fadeTime and then
 * hides itself through the state machine. m_currentAlpha records the alpha last shown. When idle
 * is entered again after a full fade, the same Fade call tweens the alpha back up to 1 without
 * hiding.
 */
using UnityEngine;
using DG.Tweening;
using CoreFramework;

namespace Goth
{
    /// <summary>
    /// Disappears after a small amount of time after being triggered.
    /// </summary>
    public sealed class FadingPlatform : ReactivePlatform
    {
        private Tweener m_fadeTween = null;
        private FadingPlatformView m_view = null;

        /// <summary>
        /// Fade length in seconds. It stays 1 unless InitialiseData replaces it.
        /// </summary>
        private float m_fadeTime = 1.0f;
        /// <summary>
        /// Fade aims at 1 minus this value, so it flips direction: from 1 the target is 0, and from
        /// 0 the target is 1.
        /// </summary>
        private float m_currentAlpha = 1.0f;

        #region interface

        public void InitialiseData(float fadeTime)
        {
            m_fadeTime = fadeTime;
        }

        #endregion

        public override void OnTriggered()
        {
            m_fadeTween.Stop(true);

            base.OnTriggered();
        }

        #region MonoBehaviour

        protected override void OnDestroyInternal()
        {
            m_fadeTween.Stop(false);
        }

        #endregion

        #region ReactivePlatform

        /// <summary>
        /// The view is looked up on the first idle entry and cached here, so a react before any
        /// idle entry would find m_view still null.
        /// </summary>
        protected override void OnIdleEnter()
        {
            base.OnIdleEnter();

            transform.position = m_initialPosition;

            m_collider2D.enabled = true;

            // Cache FadingPlatformView
            if (m_view == null)
            {
                m_view = gameObject.GetComponentOrAssert<FadingPlatformView>();
            }

            m_view.ShowParticles(true);

            // Fading platforms idle enter is also called once they are revived
            if (m_currentAlpha <= 0.0f)
            {
                // This only happens when the platform is fully transparent. The callback-free Fade
                // here tweens from 0 up to 1 and leaves the platform in idle.
                m_pooledObjectsService.SpawnObject("LevelParticles", "PlatformFading", transform.position);
                Fade();
            }
        }

        protected override void OnReactEnter()
        {
            // Vfx
            m_pooledObjectsService.SpawnObject("LevelParticles", "PlatformFading", transform.position);
            m_view.ShowParticles(false);

            // Sfx
            Vector3 position = transform.position;
            position.z = 0;
            m_audioService.Play3DSound("FadingPlatformBreak", position);

            // Hiding waits for the fade to finish, through DisableFadingPlatform.
            Fade(DisableFadingPlatform);
        }

        protected override void OnRevive()
        {
            base.OnRevive();

            m_fadeTween.Stop();
            m_fsm.ExecuteAction(ReactivePlatformFSM.Action.Idle);
        }

        #endregion

        /// <summary>
        /// Example: a fade stopped halfway leaves m_currentAlpha at 0.4. The next call then tweens
        /// from 0.4 to 0.6, not to 0 or 1.
        /// </summary>
        private void Fade(System.Action callback = null)
        {
            m_fadeTween.Stop();

            m_fadeTween = DOTween.To(
                    () => { return m_currentAlpha; },
                    SetAlpha, 1.0f - m_currentAlpha, m_fadeTime);

            m_fadeTween.OnComplete(() =>
            {
                callback.SafeInvoke();
            });
        }

        private void DisableFadingPlatform()
        {
            m_fsm.ExecuteAction(ReactivePlatformFSM.Action.Hide);
            // Reloads the react timer with the full wait before the next reaction.
            m_timerReact = m_timeBeforeReact;
        }

        private void SetAlpha(float alpha)
        {
            // Only alpha changes; each sprite keeps its own RGB.
            foreach (var sprite in m_sprites)
            {
                sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
            }

            m_currentAlpha = alpha;
        }
    }
}
