// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the walking AI (walks one way, turns at walls).
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Walks its Character in _direction: each frame it turns when ChangeDirectionOnWall is set and
    /// the controller touches a wall ahead, then passes the direction to the horizontal movement
    /// ability. On the Health's revive it goes back to its starting direction, scale and position.
    /// </summary>
    public class AIWalk : MonoBehaviour
    {
        /// whether the agent turns at ledges (needs ground detection, which the plain controller
        /// does not do)
        public bool AvoidFalling = false;
        /// whether the agent turns when it hits a wall
        public bool ChangeDirectionOnWall = true;

        protected Character _character;
        protected CharacterHorizontalMovement _characterHorizontalMovement;
        protected CorgiController _controller;
        protected Health _health;
        protected Vector2 _direction;
        protected Vector2 _initialDirection;
        protected Vector3 _initialScale;
        protected Vector3 _startPosition;

        protected virtual void Start()
        {
            Initialization();
        }

        /// <summary>
        /// Finds the components, starts walking the way the character faces and records the start.
        /// </summary>
        protected virtual void Initialization()
        {
            _character = GetComponent<Character>();
            _characterHorizontalMovement = GetComponent<CharacterHorizontalMovement>();
            _controller = GetComponent<CorgiController>();
            _health = GetComponent<Health>();

            _direction = (_character == null || _character.IsFacingRight) ? Vector2.right : Vector2.left;
            _startPosition = transform.position;
            _initialDirection = _direction;
            _initialScale = transform.localScale;

            if (_health != null)
            {
                _health.OnRevive -= OnRevive;
                _health.OnRevive += OnRevive;
            }
        }

        protected virtual void Update()
        {
            if (_character == null || _characterHorizontalMovement == null)
            {
                return;
            }

            if (ChangeDirectionOnWall && _controller != null)
            {
                if ((_direction.x < 0f && _controller.State.IsCollidingLeft) || (_direction.x > 0f && _controller.State.IsCollidingRight))
                {
                    ChangeDirection();
                }
            }

            _characterHorizontalMovement.SetHorizontalMove(_direction.x);
        }

        /// <summary>
        /// Turns around.
        /// </summary>
        protected virtual void ChangeDirection()
        {
            _direction = -_direction;
        }

        /// <summary>
        /// Back to the starting direction, scale and position.
        /// </summary>
        protected virtual void OnRevive()
        {
            _direction = _initialDirection;
            transform.localScale = _initialScale;
            transform.position = _startPosition;
            if (_character != null)
            {
                _character.Face(_direction.x >= 0f ? Character.FacingDirections.Right : Character.FacingDirections.Left);
            }
        }
    }
}
