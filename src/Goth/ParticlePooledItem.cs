/*
 * A pooled item that gathers the particle systems on its object, plays them on spawn, and returns
 * itself to the pool when its ParticleMonitor reports completion. Resetting instead hides the
 * object, stops the systems and returns it at once.
 */
using System.Collections.Generic;
using UnityEngine;
using CoreFramework;

namespace Goth
{
    /// <summary>
    /// A pooled item with default particle systems.
    /// </summary>
    public sealed class ParticlePooledItem : PooledItem
    {
        /// <summary>
        /// Particle system components.
        /// </summary>
        public List<ParticleSystem> m_particleSystems { get; private set; }
        /// <summary>
        /// Particle monitor.
        /// </summary>
        public ParticleMonitor m_particleMonitor { get; private set; }

        #region PooledObject

        public override void Initialise(GameObject gameObject, Transform poolContainer, params object[] args)
        {
            base.Initialise(gameObject, poolContainer, args);

            // Particles
            m_particleSystems = new List<ParticleSystem>();
            m_particleSystems.AddRange(gameObject.GetComponents<ParticleSystem>());
            m_particleSystems.AddRange(gameObject.GetComponentsInChildren<ParticleSystem>());

            // Particle monitor
            m_particleMonitor = gameObject.GetOrAddComponent<ParticleMonitor>();
            // m_destroy is cleared; each use ends through the OnComplete handler and ReturnToPool.
            m_particleMonitor.m_destroy = false;
        }

        protected override void OnSpawned()
        {
            // Replaces any earlier handler so completion returns the item to the pool only once.
            m_particleMonitor.OnComplete -= ReturnToPool;
            m_particleMonitor.OnComplete += ReturnToPool;
            // Play is called after the handler is in place.
            Play();
        }

        /// <summary>
        /// The object is deactivated and its particles are stopped before the item goes back to the
        /// pool.
        /// </summary>
        protected override void OnReset()
        {
            m_gameObject.SetActive(false);
            Stop();
            ReturnToPool();
        }

        #endregion

        private void Play()
        {
            for (int i = 0; i < m_particleSystems.Count; i++)
            {
                m_particleSystems[i].Play();
            }
        }

        private void Stop()
        {
            for (int i = 0; i < m_particleSystems.Count; i++)
            {
                m_particleSystems[i].Stop();
            }
        }
    }
}
