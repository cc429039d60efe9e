/*
 * Moves the stomper to a target with one linear DOTween and raises OnStompingComplete on arrival.
 * Reset stops the move and returns the stomper to its parent's origin using the transform cached
 * in Initialise, so Initialise has to run first. SetSolidity switches the blocking collider, and
 * the impact particle is exposed for other code to play.
 */
using UnityEngine;
using CoreFramework;
using DG.Tweening;

namespace Goth
{
    /// <summary>
    /// Controls the visuals for the stomper obstacle.
    /// </summary>
    public sealed class StomperView : ObstacleView
    {
        [SerializeField]
        private Collider2D m_blockerCollider = null;
        [SerializeField]
        private ParticleSystem m_particleImpact = null;

        private Transform m_transform = null;
        private Sequence m_sequence = null;

        public event System.Action OnStompingComplete;
        public ParticleSystem ImpactParticle { get { return m_particleImpact; } }

        private void Awake()
        {
        }

        public override void Initialise(ObstacleController obstacleController, ObstacleImportData importData)
        {
            base.Initialise(obstacleController, importData);
            m_transform = transform;
        }

        private void OnDestroy()
        {
            m_sequence.Stop(false);
        }

        /// <summary>
        /// Builds a new sequence to a world-space target each call. The field then refers to the
        /// latest move, which Reset and OnDestroy stop.
        /// </summary>
        public void StartMoving(Vector3 targetPosition, float moveDuration)
        {
            m_sequence = DOTween.Sequence();
            m_sequence.Append(transform.DOMove(targetPosition, moveDuration).SetEase(Ease.Linear));
            m_sequence.OnComplete(() =>
            {
                OnStompingComplete.SafeInvoke();
            });
        }

        public void Reset()
        {
            m_sequence.Stop(false);
            m_transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Switches only the blocker collider; the trigger callbacks from the base view are not
        /// affected.
        /// </summary>
        public void SetSolidity(bool state)
        {
            m_blockerCollider.enabled = state;
        }
    }
}
