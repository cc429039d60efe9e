/*
 * Plays the serialized particle system each time TriggerParticle is called; Awake does nothing.
 */
using UnityEngine;

using CoreFramework;

namespace Goth
{
    public sealed class ParticleAnimationCallback : MonoBehaviour
    {
        // Monobehaviour
        private void Awake()
        {

        }

        public void TriggerParticle()
        {
            m_particle.Play();
        }

        // Private
        [SerializeField]
        private ParticleSystem m_particle;
    }
}
