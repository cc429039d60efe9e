/*
 * Presents the mystery box. It raises OnPlayerHit when a collider tagged Player enters the trigger
 * from below. On TriggerHit it sets the remaining-hits animator parameter, fires the first-hit
 * trigger once and the hit trigger afterwards, and stops the idle particles when the box is empty.
 */
using System;
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class MysteryBoxView : MonoBehaviour
    {
        [SerializeField] private GameObject m_viewObject = null;
        [SerializeField] private Animator m_animator = null;
        [SerializeField] private ParticleSystem m_particleHit = null;
        [SerializeField] private ParticleSystem m_particleIdle = null;

        /// <summary>
        /// The animator hashes are static and computed only once, by the first view to wake.
        /// </summary>
        private static bool s_initialisedProperties = false;
        private static int s_animParameterHits;
        private static int s_animTriggerFirstHit;
        private static int s_animTriggerHit;

        private bool m_hasBeenHit = false;

        public event Action OnPlayerHit;

        public Transform m_transform { get; private set; }

        private void Awake()
        {
            if (!s_initialisedProperties)
            {
                s_initialisedProperties = true;

                s_animParameterHits = Animator.StringToHash("HitsRemaining");
                s_animTriggerFirstHit = Animator.StringToHash("FirstHit");
                s_animTriggerHit = Animator.StringToHash("Hit");
            }

            m_transform = transform;
        }

        public void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider.CompareTag("Player"))
            {
                // Only a player whose position is below the box's position counts, so landing on
                // top does not hit the box.
                if (collider.transform.position.y < this.transform.position.y)
                {
                    OnPlayerHit.SafeInvoke();
                }
            }
        }

        public void TriggerHit(int hitsRemaining)
        {
            m_animator.SetInteger(s_animParameterHits, hitsRemaining);

            if (m_hasBeenHit)
            {
                m_animator.SetTrigger(s_animTriggerHit);
            }
            else
            {
                m_animator.SetTrigger(s_animTriggerFirstHit);
            }

            // Example: with 2 hits required, the first call sets HitsRemaining to 1 with FirstHit,
            // and the second sets 0 with Hit and stops the idle particles.
            if (hitsRemaining == 0)
            {
                m_particleIdle.Stop();
            }

            m_hasBeenHit = true;
        }

        public void TriggerHitParticle()
        {
            m_particleHit.Play();
        }
    }
}
