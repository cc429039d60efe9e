// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the component that brings an object back when the player respawns.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// An object reset by its checkpoint when the player respawns (LevelManager finds it as a
    /// Respawnable). The first TriggerRespawn, sent when the level starts and the player first
    /// spawns, is skipped; later ones Revive the object: it is reactivated and its Health, if any,
    /// revived.
    /// </summary>
    public class AutoRespawn : MonoBehaviour, Respawnable
    {
        protected Health _health;
        protected bool _firstRespawn = true;

        protected virtual void Start()
        {
            _firstRespawn = true;
            _health = GetComponent<Health>();
        }

        protected virtual void Update()
        {
        }

        /// <summary>
        /// Called by the checkpoint when the player respawns.
        /// </summary>
        public virtual void TriggerRespawn()
        {
            if (_firstRespawn)
            {
                _firstRespawn = false;
                return;
            }

            Revive();
        }

        /// <summary>
        /// Reactivates the object and revives its Health.
        /// </summary>
        public virtual void Revive()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            if (_health == null)
            {
                _health = GetComponent<Health>();
            }
            if (_health != null)
            {
                _health.Revive();
            }
        }
    }
}
