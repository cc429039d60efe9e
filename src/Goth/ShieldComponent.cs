/*
 * Shows a shield effect with idle particles and a looping sound, and plays a flicker-out sequence
 * when the shield ends. The object hides itself in Awake. SetActive(true) shows it, plays a
 * particle burst and starts the loop, and pause and resume mute and unmute the loop.
 * SetActive(false) builds a timed sequence that flickers, bursts and then deactivates the object,
 * and fades the sound over the same span. Repeated calls with the same state do nothing.
 */
using CoreFramework;
using DG.Tweening;
using UnityEngine;

namespace Goth
{
    public sealed class ShieldComponent : MonoBehaviour
    {
        private const int k_flickerAmount = 3;
        private const float k_flickerDelay = 0.15f;
        private const float k_disableDelay = 1.0f;
        
        [SerializeField] private ParticleSystem m_idleParticle;
        [SerializeField] private ParticleSystem m_particleBurst;

        private Sequence m_sequence;

        private bool m_active;

        private GothAudioService m_audioService;
        private AudioAdapter m_shieldAudioLoop;

        private void Awake()
        {
            // The object starts hidden and appears only through SetActive(true), which needs the
            // audio service fetched here.
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            TweenUtils.Stop(m_sequence, false);

            if (m_audioService != null)
            {
                m_audioService.OnAudioPaused -= OnAudioPaused;
                m_audioService.OnAudioResume -= OnAudioResumed;
                m_audioService = null;
            }
        }

        public void SetActive(bool state)
        {
            if (m_active != state)
            {
                m_active = state;

                if (!m_active)
                {
                    m_idleParticle.Clear();

                    TweenUtils.Stop(m_sequence, false);
                    m_sequence = DOTween.Sequence();

                    // Three cycles of waiting 0.15 s, emitting two particles, waiting 0.15 s and
                    // clearing make up the flicker; with the final 1.0 s wait, the sequence lasts
                    // 1.9 s.
                    for (var i = 0; i < k_flickerAmount; ++i)
                    {
                        m_sequence.AppendInterval(k_flickerDelay);

                        m_sequence.AppendCallback(() => { m_idleParticle.Emit(2); });

                        m_sequence.AppendInterval(k_flickerDelay);

                        m_sequence.AppendCallback(() => { m_idleParticle.Clear(); });
                    }

                    m_sequence.AppendCallback(() =>
                    {
                        m_idleParticle.Stop();
                        m_particleBurst.Play();
                    });

                    m_sequence.AppendInterval(k_disableDelay);

                    m_sequence.AppendCallback(() => { gameObject.SetActive(false); });

                    m_sequence.Play();

                    if (m_shieldAudioLoop != null)
                    {
                        // The sound fades over the sequence's full 1.9 s, so it goes quiet as the
                        // object turns off.
                        m_shieldAudioLoop.FadeOut(m_sequence.Duration());
                    }
                }
                else
                {
                    // Kills a flicker-out that is still running, so its last callback cannot hide
                    // the shield that was just shown.
                    TweenUtils.Stop(m_sequence, false);
                    gameObject.SetActive(true);
                    m_particleBurst.Play();

                    m_shieldAudioLoop = m_audioService.Play2DSound("ActiveShieldLoop");

                    // Removing before adding avoids duplicate handlers across repeated
                    // activations.
                    m_audioService.OnAudioPaused -= OnAudioPaused;
                    m_audioService.OnAudioResume -= OnAudioResumed;
                    m_audioService.OnAudioPaused += OnAudioPaused;
                    m_audioService.OnAudioResume += OnAudioResumed;
                }
            }
        }

        public bool IsActive()
        {
            return m_active;
        }

        private void OnAudioPaused()
        {
            if (m_shieldAudioLoop != null)
            {
                m_shieldAudioLoop.Mute();
            }
        }

        private void OnAudioResumed()
        {
            if (m_shieldAudioLoop != null)
            {
                m_shieldAudioLoop.Unmute();
            }
        }
    }
}
