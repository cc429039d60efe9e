// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the movement abilities the game sets up (horizontal movement, jump, wall clinging, wall jump).
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Walking. SetHorizontalMove sets the wanted direction (-1..1); each frame the ability gives
    /// the controller a horizontal speed of move × MovementSpeed, turns the character toward the
    /// move and switches the movement state between Idle and Walking.
    /// </summary>
    public class CharacterHorizontalMovement : CharacterAbility
    {
        /// the speed restored by ResetHorizontalSpeed
        public float DefaultMovementSpeed = 8f;
        /// the current speed, in units per second at full move
        public float MovementSpeed = 8f;

        protected float _horizontalMovement;

        public virtual void SetHorizontalMove(float value)
        {
            _horizontalMovement = value;
        }

        /// <summary>
        /// Sets MovementSpeed back to DefaultMovementSpeed.
        /// </summary>
        public virtual void ResetHorizontalSpeed()
        {
            MovementSpeed = DefaultMovementSpeed;
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();

            if (!AbilityPermitted || _controller == null || _character == null)
            {
                return;
            }
            if (_condition != null && _condition.CurrentState != CharacterStates.CharacterConditions.Normal)
            {
                return;
            }

            _controller.SetHorizontalForce(_horizontalMovement * MovementSpeed);

            if (_horizontalMovement > 0.1f && !_character.IsFacingRight)
            {
                _character.Face(Character.FacingDirections.Right);
            }
            else if (_horizontalMovement < -0.1f && _character.IsFacingRight)
            {
                _character.Face(Character.FacingDirections.Left);
            }

            if (_movement == null)
            {
                return;
            }
            bool moving = Mathf.Abs(_horizontalMovement) > 0.1f;
            if (moving && _movement.CurrentState == CharacterStates.MovementStates.Idle)
            {
                _movement.ChangeState(CharacterStates.MovementStates.Walking);
            }
            else if (!moving && _movement.CurrentState == CharacterStates.MovementStates.Walking)
            {
                _movement.ChangeState(CharacterStates.MovementStates.Idle);
            }
        }

        public override void Reset()
        {
            base.Reset();
            _horizontalMovement = 0f;
        }
    }

    /// <summary>
    /// Jumping. JumpStart (or the input manager's jump button) uses one of NumberOfJumps: the first
    /// gives the speed to reach JumpHeight, later ones DoubleJumpHeight, and each raises an
    /// MMCharacterEvent of type Jump. The jumps come back when the controller is grounded.
    /// </summary>
    public class CharacterJump : CharacterAbility
    {
        /// where a jump may start
        public enum JumpBehavior
        {
            CanJumpOnGround,
            CanJumpOnGroundAndFromFall
        }

        public float JumpHeight = 3.025f;
        public float DoubleJumpHeight = 2f;
        public int NumberOfJumps = 2;
        public JumpBehavior JumpRestrictions = JumpBehavior.CanJumpOnGround;

        /// the jumps left before landing
        public int NumberOfJumpsLeft { get; protected set; }
        /// true while in the air after a second (or later) jump
        public bool DoubleJumping { get; protected set; }

        protected override void Initialization()
        {
            base.Initialization();
            NumberOfJumpsLeft = NumberOfJumps;
        }

        protected override void HandleInput()
        {
            if (_inputManager.JumpButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
            {
                JumpStart();
            }
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();

            if (_controller != null && _controller.State.IsGrounded && _controller.Speed.y <= 0f)
            {
                NumberOfJumpsLeft = NumberOfJumps;
                DoubleJumping = false;
            }
        }

        /// <summary>
        /// Starts a jump when one is left and the restrictions allow it.
        /// </summary>
        public virtual void JumpStart()
        {
            if (!AbilityPermitted || _controller == null || _character == null || NumberOfJumpsLeft <= 0)
            {
                return;
            }
            if (_condition != null && _condition.CurrentState != CharacterStates.CharacterConditions.Normal)
            {
                return;
            }

            bool firstJump = NumberOfJumpsLeft == NumberOfJumps;
            // A first jump made in the air (falling off a ledge) needs CanJumpOnGroundAndFromFall.
            if (firstJump && !_controller.State.IsGrounded && JumpRestrictions == JumpBehavior.CanJumpOnGround)
            {
                return;
            }

            NumberOfJumpsLeft--;
            DoubleJumping = !firstJump;

            float height = firstJump ? JumpHeight : DoubleJumpHeight;
            _controller.SetVerticalForce(Mathf.Sqrt(2f * height * Mathf.Abs(_controller.DefaultParameters.Gravity)));
            _controller.State.IsCollidingBelow = false;

            if (_movement != null)
            {
                _movement.ChangeState(firstJump ? CharacterStates.MovementStates.Jumping : CharacterStates.MovementStates.DoubleJumping);
            }
            MMEventManager.TriggerEvent(new MMCharacterEvent(MMCharacterEventTypes.Jump));
        }

        /// <summary>
        /// Drops through the one-way platform the character stands on: the controller leaves its
        /// ground contact and the character falls.
        /// </summary>
        public virtual void JumpDownFromOneWayPlatform()
        {
            if (_controller == null)
            {
                return;
            }

            _controller.ResetState();
            _controller.SetVerticalForce(Mathf.Min(_controller.Speed.y, 0f));
            if (_movement != null)
            {
                _movement.ChangeState(CharacterStates.MovementStates.Falling);
            }
        }

        public override void Reset()
        {
            base.Reset();
            NumberOfJumpsLeft = NumberOfJumps;
            DoubleJumping = false;
        }
    }

    /// <summary>
    /// Sliding down walls. Holds the factor the fall speed is multiplied by while clinging.
    /// </summary>
    public class CharacterWallClinging : CharacterAbility
    {
        /// fall speed multiplier while clinging (0..1)
        public float WallClingingSlowFactor = 0.6f;
    }

    /// <summary>
    /// Jumping off walls. Holds the force given by a wall jump.
    /// </summary>
    public class CharacterWalljump : CharacterAbility
    {
        /// the force (x away from the wall, y up) of a wall jump
        public Vector2 WallJumpForce = new Vector2(10f, 4f);
    }
}
