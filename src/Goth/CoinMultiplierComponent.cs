/*
 * Drives the visuals and audio of the coin multiplier power-up: a VFX transform that follows a
 * target, a full-screen vignette that fades in, and a looping sound. Initialise must run first,
 * because it fetches the audio service that SetActive uses. SetActive(true) fades the vignette in,
 * starts the loop and hooks pause and resume so the loop is muted and unmuted; SetActive(false)
 * reverses all three. StartExpireEffect blinks the VFX and vignette for 1.25 seconds and then
 * hides the vignette, and StopExpireEffect cancels that blinking and restores the shown state.
 */
using System;
using CoreFramework;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Goth
{
    public sealed class CoinMultiplierComponent : MonoBehaviour
    {
        public const string k_powerUpPath = "Prefabs/PowerUps/CoinMultiplier";

        /// <summary>
        /// Matches the blink run in StartExpireEffect, which is 10 toggles of 0.125 seconds each.
        /// </summary>
        public const float k_expireEffectDuration = 1.25f;

        private const float k_fadeDuration = 1.0f;
        private const int k_numLoops = 10;

        [SerializeField] private FollowComponent m_followComponentVFX;
        [SerializeField] private Transform m_transformVFX;

        [SerializeField] private Image m_imageVignette;
        [SerializeField] private Canvas m_canvasVignette;

        /// <summary>
        /// Scale used for the off frames of the blink, which shrink the VFX to almost nothing
        /// instead of deactivating it.
        /// </summary>
        private readonly Vector3 k_hiddenFlashScale = Vector3.one * 0.01f;

        private GothAudioService m_audioService;
        private Sequence m_sequenceVignette;
        private Sequence m_sequenceVFXExpire;
        private AudioAdapter m_loopingAudio;
        private Vector3 m_originalScale;

        private void Awake()
        {
            // Captured before any blink can shrink the VFX, so every restore goes back to the
            // prefab scale.
            m_originalScale = m_transformVFX.localScale;
        }

        private void OnDestroy()
        {
            // Kills both sequences so no callback touches this object after destruction, and stops
            // the loop so it does not keep playing.
            TweenUtils.Stop(m_sequenceVignette, false);
            TweenUtils.Stop(m_sequenceVFXExpire, false);

            if (m_loopingAudio != null)
            {
                m_loopingAudio.Stop();
            }
        }

        public void Initialise(Transform playerTransform)
        {
            // The cast assumes the registered AudioService is a GothAudioService and throws
            // otherwise; SetActive depends on this field.
            m_audioService = (GothAudioService)GlobalDirector.Service<AudioService>();
            m_followComponentVFX.SetTarget(playerTransform);
        }

        public void SetFollowTarget(Transform targetTransform)
        {
            m_followComponentVFX.SetTarget(targetTransform);
        }

        public void StartExpireEffect()
        {
            // Restarting kills any blink already running, so two sequences never toggle the same
            // objects.
            TweenUtils.Stop(m_sequenceVFXExpire, false);
            m_sequenceVFXExpire = DOTween.Sequence();

            var timer = 0f;
            var visible = false;
            var flashPeriod = 0.125f;

            var vignetteObject = m_imageVignette.gameObject;

            // The tween only measures time: timer runs from 0 to 0.125 in 0.125 s, and with 10
            // yoyo loops OnStepComplete fires once per leg, 10 times over 1.25 s. Since visible
            // starts false, the toggles go shown, hidden, shown and so on, and the tenth leaves
            // everything hidden until OnComplete.
            var vignetteFlashTween = DOTween
                .To(() => timer, val => timer = val, flashPeriod, flashPeriod)
                .OnStepComplete(() =>
                {
                    visible = !visible;
                    m_transformVFX.localScale = visible ? m_originalScale : k_hiddenFlashScale;
                    vignetteObject.SetActive(visible);
                })
                .SetLoops(k_numLoops, LoopType.Yoyo);

            m_sequenceVFXExpire.Append(vignetteFlashTween);

            // Restores the shown state that the last blink left hidden, then turns the vignette
            // canvas off through HideVignette.
            m_sequenceVFXExpire.OnComplete(() =>
            {
                m_transformVFX.localScale = m_originalScale;
                vignetteObject.SetActive(true);

                HideVignette();
            });
        }

        public void StopExpireEffect()
        {
            TweenUtils.Stop(m_sequenceVFXExpire, false);
            // Stopping mid-blink can leave the VFX shrunk or the vignette off, so both are put
            // back.
            m_transformVFX.localScale = m_originalScale;
            m_imageVignette.gameObject.SetActive(true);
        }

        public void SetActive(bool state)
        {
            if (state)
            {
                ShowVignette();

                m_audioService.Play2DSound("MagnetCollect");
                // The previous loop is stopped before it is replaced, so repeated calls with true
                // keep a single loop playing.
                if (m_loopingAudio != null)
                {
                    m_loopingAudio.Stop();
                }
                m_loopingAudio = m_audioService.Play2DSound("MagnetActiveLoop");

                // Removing before adding keeps one subscription per handler even when
                // SetActive(true) runs several times.
                m_audioService.OnAudioPaused -= OnAudioPaused;
                m_audioService.OnAudioResume -= OnAudioResumed;
                m_audioService.OnAudioPaused += OnAudioPaused;
                m_audioService.OnAudioResume += OnAudioResumed;
            }
            else
            {
                HideVignette();
                
                m_audioService.OnAudioPaused -= OnAudioPaused;
                m_audioService.OnAudioResume -= OnAudioResumed;
                
                if (m_loopingAudio != null)
                {
                    m_loopingAudio.Stop();
                }
            }

            m_transformVFX.gameObject.SetActive(state);
        }

        private void ShowVignette()
        {
            TweenUtils.Stop(m_sequenceVignette, false);
            m_sequenceVignette = DOTween.Sequence();

            // The canvas is re-enabled here because HideVignette deactivates it; the fade then
            // runs from the image's current alpha to 1 over one second.
            m_canvasVignette.gameObject.SetActive(true);

            var vignetteFadeInTween = m_imageVignette.DOFade(1.0f, k_fadeDuration);
            m_sequenceVignette.Append(vignetteFadeInTween);
            m_sequenceVignette.Play();
        }

        private void HideVignette()
        {
            // Hiding deactivates the canvas at once instead of fading, after killing any fade in
            // progress.
            TweenUtils.Stop(m_sequenceVignette, false);

            m_canvasVignette.gameObject.SetActive(false);
        }

        /// <summary>
        /// Mutes rather than stops, so OnAudioResumed can bring the same loop back.
        /// </summary>
        private void OnAudioPaused()
        {
            if (m_loopingAudio != null)
            {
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
    }
}
