/*
 * Drives a walking enemy that either patrols, or walks between waypoints and turns when it has
 * passed the current one. Update stops movement while the character is dead or paused. Otherwise
 * it runs the base walk, checks the waypoint, applies the heading and clears the turn flag. Each
 * ChangeDirection sets that flag, so the heading flips at most once per frame, and in waypoint
 * mode each flip also moves on to the next waypoint. SetWayPoints should come before Initialise,
 * which faces the enemy toward waypoint 0.
 */
using System;
using MoreMountains.CorgiEngine;
using UnityEngine;
using MoreMountains.Tools;
using CoreFramework;

namespace Goth
{
	/// <summary>
	/// Add this component to an enemy and it'll walk, and avoid falling if it's configured to do so or change direction when hitting a wall otherwise
	/// </summary>
	[RequireComponent(typeof(CharacterHorizontalMovement))]
	public class AIPatrol : AIWalk
    {
        public enum WalkBehaviours
        {
            Patrol,
            PatrolWayPoints,
            MoveOnSight
        };

        /// <summary>
        /// The default waypoint array has this many entries, all at the origin until SetWayPoints
        /// replaces it.
        /// </summary>
        const int k_wayPointCount = 2;

        [SerializeField] WalkBehaviours m_walkBehaviour;
        bool m_directionChanged = false;

        /// <summary>
        /// Waypoints in world space. In waypoint mode the enemy walks toward the current one and
        /// turns once it is behind.
        /// </summary>
        [Header("Way Points")]
        Vector3[] m_wayPoints = new Vector3[k_wayPointCount];

        /// <summary>
        /// Set to 0 by Initialise and OnRevive.
        /// </summary>
        int m_wayPointIndex = -1;

        public event Action OnInitialised;

        protected override void Update()
        {
            if ((_character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead) || 
                (_character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Paused))
            {
                _characterHorizontalMovement.SetHorizontalMove(0f);
                return;
            }
            else
            {
                base.Update();
                CheckForWayPoints();
                _characterHorizontalMovement.SetHorizontalMove(_direction.x);
                // Clearing the flag here allows one new turn in the next frame.
                m_directionChanged = false;
            }
        }

        protected override void Initialization()
        {
            base.Initialization();

            // Raised after the base setup, so listeners see an initialised walker.
            OnInitialised.SafeInvoke();
        }

        public void SetWayPoints(Vector3[] wayPoints)
        {
            m_wayPoints = wayPoints;
        }

        public void Initialise(WalkBehaviours walkBehaviour, bool avoidFalling = false, bool changeDirOnWall = true)
        {
            m_walkBehaviour = walkBehaviour;
            AvoidFalling = avoidFalling;
            ChangeDirectionOnWall = changeDirOnWall;
            m_wayPointIndex = 0;

            // The facing comes only from the sign of the x offset to waypoint 0. A waypoint level
            // with or to the left of the enemy gives Left.
            Vector3 direction = (m_wayPoints[m_wayPointIndex] - transform.position).normalized;

            Character.FacingDirections newDir = (direction.x > 0) ? Character.FacingDirections.Right : Character.FacingDirections.Left;
          
            _character.Face(newDir);

            _direction = _character.IsFacingRight ? Vector2.right : Vector2.left;
            m_directionChanged = false;

            _startPosition = transform.position;

            // we store our various directions and positions
            _initialDirection = _direction;
            _initialScale = transform.localScale;
        }

        void CheckForWayPoints()
        {
            if(m_walkBehaviour != WalkBehaviours.PatrolWayPoints)
            {
                return;
            }

            var wayPointDir = (m_wayPoints[m_wayPointIndex] - transform.position).normalized;
            // Mathf.Sign returns 1 for 0, so a waypoint exactly level on x counts as being to the
            // right.
            if(Mathf.Sign(wayPointDir.x) != Mathf.Sign(_direction.x))
            {
                ChangeDirection();
            }
        }

        protected override void ChangeDirection()
        {
            if(m_directionChanged)
            {
                return;
            }

            m_directionChanged = true; // Flag is set to stop multiple hit messages

            _direction = -_direction;

            if(m_walkBehaviour == WalkBehaviours.PatrolWayPoints)
            {
                // Wraps the index: with 2 waypoints it goes 0, 1, 0, 1, and each turn sets the
                // next target.
                m_wayPointIndex = (m_wayPointIndex + 1) % m_wayPoints.Length;
            }
        }
        
        protected override void OnRevive()
        {
            base.OnRevive();
            m_wayPointIndex = 0;
        }
    }
}
