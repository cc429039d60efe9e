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
