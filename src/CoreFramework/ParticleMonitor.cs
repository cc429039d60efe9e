/*
 * Watches every particle system on this object and its children, checking every half second until
 * none is alive. It then raises OnComplete and, when m_destroy is set, destroys the GameObject.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace CoreFramework {
    public sealed class ParticleMonitor: MonoBehaviour {
        #region Events
        public event Action OnComplete;
        #endregion

        #region Fields
        private const float k_updateDelay = 0.5f;
        public bool m_destroy = true;
        private List<ParticleSystem> m_particleSystems = new List<ParticleSystem>();
        #endregion

        #region Lifecycle Methods
        private void OnEnable() {
            m_particleSystems.AddRange(GetComponentsInChildren<ParticleSystem>());
            StartCoroutine(CheckState());
        }
        #endregion

        #region Coroutines
        private IEnumerator CheckState() {
            while(true) {
                // The wait comes before each check, so completion is noticed up to 0.5 seconds
                // after the last system stops being alive.
                yield return new WaitForSeconds(k_updateDelay);

                var activeSystem = false;

                foreach(var particleSystem in m_particleSystems) {
                    if(particleSystem.IsAlive()) {
                        activeSystem = true;
                        break;
                    }
                }

                if(!activeSystem) {
                    OnComplete.SafeInvoke();
                    // Clearing the event means each subscriber is called once, even though the
                    // loop keeps polling when the object is not destroyed.
                    OnComplete = null;

                    if(m_destroy) {
                        Destroy(gameObject);
                    }
                }
            }
        }
        #endregion
    }
}
