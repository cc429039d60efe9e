using System;
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth {
    /// <summary>
    /// A switch that is destroyed by hiding its visuals and playing particles rather than a death
    /// animation.
    /// </summary>
    public sealed class BonusSwitchEnemyView : EnemyView {
        [SerializeField] GameObject m_viewObject;
        [SerializeField] ParticleSystem m_particleIdle;
        [SerializeField] ParticleSystem m_particleDestroy;

        public Stompable m_stompable { get; private set; }

        void Awake() {
            m_stompable = gameObject.GetComponentOrAssert<Stompable>();
        }

        protected override void Start() {
        }

        /// <summary>
        /// The callback is never invoked, so callers must not wait on it for completion.
        /// </summary>
        public override void TriggerDeath(Action callback = null) {
            m_viewObject.SetActive(false);
            m_particleIdle.Stop();
            m_particleDestroy.Play();
        }

        // We don't want this particle to respond to the Pause and Unpause actions in the enemy controller
        public override void Pause() { }
        public override void Unpause() { }
    }
}
