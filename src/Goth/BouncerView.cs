/*
 * Presents the bouncer: it exposes the serialized jumper component and plays named animations on
 * layers, with only the idle clip listed as looping.
 */
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public sealed class BouncerView : CharacterView
    {
        [SerializeField]
        private Jumper m_jumper = null;

        [SerializeField]
        private ParticleSystem m_particleHit;

        private static readonly HashSet<string> k_loopingAnimations;

        public Jumper Jumper { get { return m_jumper; } }

        public override HashSet<string> LoopingAnimations
        {
            get
            {
                return k_loopingAnimations;
            }
        }

        private void Awake()
        {
        }

        public override void TriggerIdle()
        {
            TriggerAnimation("Idle_01", null, (int)Layers.Representative);
        }

        public void TriggerAttack()
        {
            TriggerAnimation("Attack", null, (int)Layers.Effect);
            // The attack also bursts the hit particles, so the effect plays once per bounce.
            m_particleHit.Play();
        }

        static BouncerView()
        {
            // The static constructor fills the set once, and LoopingAnimations returns that same
            // set to every instance.
            k_loopingAnimations = new HashSet<string>()
            {
                "Idle_01"
            };
        }
    }
}
