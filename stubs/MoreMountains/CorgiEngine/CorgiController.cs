// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the character's physics controller, holding forces and contacts as plain state.
using System;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// The controller's tunable values.
    /// </summary>
    [Serializable]
    public class CorgiControllerParameters
    {
        /// vertical acceleration, in units per second squared (negative pulls down)
        public float Gravity = -30f;
        /// how fast the horizontal speed changes while airborne
        public float SpeedAccelerationInAir = 5f;
    }

    /// <summary>
    /// A platformer controller without a simulation: it keeps the speed it is given (SetForce,
    /// AddForce...), a pending bounce force and its contact state (State, StandingOn), but does not
    /// move the object or detect collisions itself.
    /// </summary>
    public class CorgiController : MonoBehaviour
    {
        public CorgiControllerParameters DefaultParameters = new CorgiControllerParameters();
        /// the layers of moving one-way platforms
        public LayerMask MovingOneWayPlatformMask;

        /// the contact state (grounded, colliding on each side, objects above and below)
        public CorgiControllerState State { get; protected set; }
        /// the current speed, in units per second
        public Vector2 Speed { get { return _speed; } }
        /// a bounce force waiting to be applied by the bounce ability (0 when none)
        public float BounceForce { get; protected set; }
        /// the object the controller stands on, or null
        public GameObject StandingOn
        {
            get { return _standingOn; }
            set
            {
                _standingOn = value;
                State.ObjectBelow = value;
            }
        }

        /// <summary>
        /// The bottom centre of the object's 2D collider, or its position when it has none.
        /// </summary>
        public Vector2 ColliderBottomPosition
        {
            get
            {
                Collider2D collider = GetComponent<Collider2D>();
                if (collider == null)
                {
                    return transform.position;
                }
                Bounds bounds = collider.bounds;
                return new Vector2(bounds.center.x, bounds.min.y);
            }
        }

        protected Vector2 _speed;
        protected GameObject _standingOn;

        public CorgiController()
        {
            State = new CorgiControllerState();
        }

        public virtual void SetForce(Vector2 force)
        {
            _speed = force;
        }

        public virtual void SetHorizontalForce(float x)
        {
            _speed.x = x;
        }

        public virtual void SetVerticalForce(float y)
        {
            _speed.y = y;
        }

        public virtual void AddForce(Vector2 force)
        {
            _speed += force;
        }

        /// <summary>
        /// Stores a bounce force for the bounce ability to apply (0 clears it).
        /// </summary>
        public virtual void SetBounceForce(float force)
        {
            BounceForce = force;
        }

        /// <summary>
        /// Clears the contacts: not grounded, not touching anything, standing on nothing.
        /// </summary>
        public virtual void ResetState()
        {
            State.Reset();
            State.IsCollidingBelow = false;
            State.OnAMovingPlatform = false;
            State.WasGroundedLastFrame = false;
            _standingOn = null;
        }
    }
}
