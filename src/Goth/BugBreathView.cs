using CoreFramework;
using DG.Tweening;
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Breath visuals driven by a particle system and a single tween sequence.
    /// </summary>
    public class BugBreathView : ProjectileView
    {
        private const float k_fadeDuration = 1.0f;

        [SerializeField]
        private ParticleSystem m_particleSystem = null;

        private Vector3 m_throwOffset = Vector3.zero;
        private float m_lifeSpan = 0.0f;

        private Sequence m_sequence = null;

        private void Awake()
        {
        }

        public void OnDestroy()
        {
            StopTweens();
        }

        /// <summary>
        /// The offset always points right; facing is applied through the transform's scale sign.
        /// </summary>
        public void Initialise(float throwDistance, float lifeSpan)
        {
            m_lifeSpan = lifeSpan;
            m_throwOffset = Vector3.right * throwDistance;
        }

        /// <summary>
        /// Breathes from the spawn position: the particles play while the breath travels the throw
        /// distance in the facing direction over its life span, then the callback is called.
        /// </summary>
        public void Fire(Vector3 spawnPosition, System.Action onBreathFinished, bool isFacingRight)
        {
            StopTweens();

            transform.position = spawnPosition;
            m_particleSystem.Play();

            Vector3 targetPosition = spawnPosition + (isFacingRight ? m_throwOffset : -m_throwOffset);

            m_sequence = DOTween.Sequence();
            m_sequence.Append(transform.DOMove(targetPosition, m_lifeSpan).SetEase(Ease.OutCubic));
            m_sequence.AppendCallback(() => onBreathFinished.SafeInvoke());
        }

        /// <summary>
        /// Stops emitting and lets the particles already out fade for k_fadeDuration, then calls
        /// the callback.
        /// </summary>
        public void Reload(System.Action onReloaded)
        {
            StopTweens();

            m_particleSystem.Stop();

            m_sequence = DOTween.Sequence();
            m_sequence.AppendInterval(k_fadeDuration);
            m_sequence.AppendCallback(() => onReloaded.SafeInvoke());
        }

        /// <summary>
        /// Also called from OnDestroy so the sequence is stopped before the object goes away.
        /// </summary>
        public void StopTweens()
        {
            TweenUtils.Stop(m_sequence, false);
        }

        void OnParticleSystemStopped()
        {
            m_particleSystem.Stop();
        }
    }
}
