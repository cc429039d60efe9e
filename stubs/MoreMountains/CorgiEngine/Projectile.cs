// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): a projectile that flies in a straight line until its lifetime runs out.
using System;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Moves its object along Direction at Speed units per second while active. After LifeTime
    /// seconds of flight it stops and raises OnExpired; activating it again starts a new flight.
    /// </summary>
    public class Projectile : MonoBehaviour
    {
        /// units per second
        public float Speed = 10f;
        /// seconds of flight before it expires (0 for never)
        public float LifeTime = 2f;
        public Vector3 Direction = Vector3.right;

        /// Raised once when the lifetime runs out.
        public event Action OnExpired;

        protected float _flightTime;
        protected bool _expired;

        protected virtual void OnEnable()
        {
            _flightTime = 0f;
            _expired = false;
        }

        protected virtual void Update()
        {
            if (_expired)
            {
                return;
            }

            transform.position += Direction * (Speed * Time.deltaTime);
            _flightTime += Time.deltaTime;

            if (LifeTime > 0f && _flightTime >= LifeTime)
            {
                _expired = true;
                Action onExpired = OnExpired;
                if (onExpired != null)
                {
                    onExpired();
                }
            }
        }

        /// <summary>
        /// Sets the shooter; nothing touches here, so nothing keeps it.
        /// </summary>
        public virtual void SetOwner(GameObject newOwner)
        {
        }

        public virtual void SetDirection(Vector3 newDirection, Quaternion newRotation, bool spawnerIsFacingRight = true)
        {
            Direction = newDirection;
            transform.rotation = newRotation;
        }

        public virtual void SetDeathParticle(string particleName)
        {
        }
    }
}
