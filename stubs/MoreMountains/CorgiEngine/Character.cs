// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the Character component that ties a controller, health, input and abilities together.
using System;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// A player or AI character. It holds the condition and movement state machines (whose changes
    /// are raised as MMStateChangeEvent), its facing, its links to the CorgiController, Health and
    /// InputManager on the same object, and runs its abilities every frame.
    /// </summary>
    public class Character : MonoBehaviour
    {
        public enum FacingDirections
        {
            Left,
            Right
        }

        public enum CharacterTypes
        {
            Player,
            Player1,
            AI
        }

        public CharacterTypes CharacterType = CharacterTypes.AI;
        /// the direction the character faces when it is initialised
        public FacingDirections InitialFacingDirection = FacingDirections.Right;

        public CorgiController _controller;
        public Health _health;

        public MMStateMachine<CharacterStates.MovementStates> MovementState;
        public MMStateMachine<CharacterStates.CharacterConditions> ConditionState;

        public bool IsFacingRight { get; protected set; }
        public InputManager LinkedInputManager { get; protected set; }

        /// Raised when the character's object is destroyed.
        public event Action OnDestroyed;

        protected GameObject _characterModel;
        protected CharacterAbility[] _characterAbilities = new CharacterAbility[0];
        protected bool _initialised;

        /// <summary>
        /// The object that shows the character. State change events carry it as their Target.
        /// </summary>
        public GameObject CharacterModel
        {
            get { return _characterModel; }
            set
            {
                _characterModel = value;
                GameObject target = value != null ? value : gameObject;
                if (MovementState != null)
                {
                    MovementState.Target = target;
                }
                if (ConditionState != null)
                {
                    ConditionState.Target = target;
                }
            }
        }

        protected virtual void Awake()
        {
            CreateStateMachines();
        }

        protected virtual void Start()
        {
            if (!_initialised)
            {
                Initialise();
            }
            else
            {
                BindComponents();
            }
        }

        /// <summary>
        /// Finds the controller, health, abilities and (for players) the input manager, and faces
        /// InitialFacingDirection. May be called again: it finds the components afresh.
        /// </summary>
        public virtual void Initialise()
        {
            CreateStateMachines();
            BindComponents();
            Face(InitialFacingDirection);
            _initialised = true;
        }

        /// <summary>
        /// The level's camera controller, found in the scene.
        /// </summary>
        public virtual Goth.LevelCameraController GetLevelCameraController()
        {
            return FindObjectOfType<Goth.LevelCameraController>();
        }

        /// <summary>
        /// Turns the character to the given direction.
        /// </summary>
        public virtual void Face(FacingDirections facingDirection)
        {
            IsFacingRight = facingDirection == FacingDirections.Right;
        }

        /// <summary>
        /// Puts the character at the spawn point facing the given way, back in the Normal
        /// condition and Idle, with its forces cleared and its health revived. A character that
        /// still has health keeps it; a dead one gets its initial health back.
        /// </summary>
        public virtual void RespawnAt(Vector3 spawnPoint, FacingDirections facingDirection)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            transform.position = spawnPoint;
            Face(facingDirection);

            if (_controller != null)
            {
                _controller.enabled = true;
                _controller.SetForce(Vector2.zero);
                _controller.ResetState();
            }

            ResetAbilities();
            ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
            MovementState.ChangeState(CharacterStates.MovementStates.Idle);

            if (_health != null)
            {
                _health.Respawned();
            }
        }

        /// <summary>
        /// Resets the abilities and the controller's forces, and returns to Idle.
        /// </summary>
        public virtual void Reset()
        {
            if (_controller != null)
            {
                _controller.SetForce(Vector2.zero);
                _controller.ResetState();
            }

            ResetAbilities();

            if (MovementState != null)
            {
                MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            }
        }

        /// <summary>
        /// Each frame: every enabled ability reads its input (when the character is Normal and has
        /// an input manager), then processes.
        /// </summary>
        protected virtual void Update()
        {
            if (LinkedInputManager == null && IsPlayer)
            {
                LinkedInputManager = FindObjectOfType<InputManager>();
            }

            _characterAbilities = GetComponents<CharacterAbility>();
            foreach (CharacterAbility ability in _characterAbilities)
            {
                if (ability == null || !ability.enabled || !ability.AbilityInitialized)
                {
                    continue;
                }

                ability.ProcessInput();
            }

            foreach (CharacterAbility ability in _characterAbilities)
            {
                if (ability == null || !ability.enabled || !ability.AbilityInitialized)
                {
                    continue;
                }

                ability.ProcessAbility();
            }
        }

        protected virtual void OnDestroy()
        {
            Action onDestroyed = OnDestroyed;
            if (onDestroyed != null)
            {
                onDestroyed();
            }
        }

        /// True for the player types.
        internal bool IsPlayer
        {
            get { return CharacterType == CharacterTypes.Player || CharacterType == CharacterTypes.Player1; }
        }

        protected void CreateStateMachines()
        {
            GameObject target = _characterModel != null ? _characterModel : gameObject;
            if (MovementState == null)
            {
                MovementState = new MMStateMachine<CharacterStates.MovementStates>(target, true);
            }
            if (ConditionState == null)
            {
                ConditionState = new MMStateMachine<CharacterStates.CharacterConditions>(target, true);
            }
        }

        protected void BindComponents()
        {
            _controller = GetComponent<CorgiController>();
            _health = GetComponent<Health>();
            if (IsPlayer && LinkedInputManager == null)
            {
                LinkedInputManager = FindObjectOfType<InputManager>();
            }
            _characterAbilities = GetComponents<CharacterAbility>();
        }

        protected void ResetAbilities()
        {
            foreach (CharacterAbility ability in GetComponents<CharacterAbility>())
            {
                if (ability != null && ability.enabled)
                {
                    ability.Reset();
                }
            }
        }
    }
}
