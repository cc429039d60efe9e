// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the base of a character's abilities.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// An ability of the Character on the same object. At Start its references (_character,
    /// _controller, _health, _inputManager, _condition, _movement, _characterJump) are set and
    /// Initialization runs once; then every frame the Character calls HandleInput (when the
    /// ability is permitted, the character Normal and an input manager linked) and ProcessAbility.
    /// </summary>
    public class CharacterAbility : MonoBehaviour
    {
        /// whether the ability may act (PermitAbility sets it)
        public bool AbilityPermitted = true;

        /// true once Initialization has run
        public bool AbilityInitialized { get { return _abilityInitialized; } }

        protected Character _character;
        protected CorgiController _controller;
        protected Health _health;
        protected InputManager _inputManager;
        protected CharacterJump _characterJump;
        protected MMStateMachine<CharacterStates.CharacterConditions> _condition;
        protected MMStateMachine<CharacterStates.MovementStates> _movement;
        protected bool _abilityInitialized;

        protected virtual void Start()
        {
            BindReferences();
            Initialization();
            _abilityInitialized = true;
        }

        /// <summary>
        /// Runs once at Start, with the references already set.
        /// </summary>
        protected virtual void Initialization()
        {
            BindReferences();
            _abilityInitialized = true;
        }

        /// <summary>
        /// Called every frame by the Character.
        /// </summary>
        public virtual void ProcessAbility()
        {
        }

        /// <summary>
        /// Reads the linked input manager; called every frame before ProcessAbility while the
        /// character is Normal.
        /// </summary>
        protected virtual void HandleInput()
        {
        }

        /// <summary>
        /// Puts the ability back to its starting state (on respawn).
        /// </summary>
        public virtual void Reset()
        {
        }

        public virtual void PermitAbility(bool abilityPermitted)
        {
            AbilityPermitted = abilityPermitted;
        }

        /// <summary>
        /// The Character's per-frame input step.
        /// </summary>
        internal void ProcessInput()
        {
            if (_character == null)
            {
                return;
            }
            if (_inputManager == null)
            {
                _inputManager = _character.LinkedInputManager;
            }
            if (_inputManager == null || !AbilityPermitted)
            {
                return;
            }
            if (_condition != null && _condition.CurrentState != CharacterStates.CharacterConditions.Normal)
            {
                return;
            }
            HandleInput();
        }

        protected void BindReferences()
        {
            _character = GetComponent<Character>();
            if (_character == null)
            {
                _character = GetComponentInParent<Character>();
            }
            _controller = GetComponent<CorgiController>();
            _health = GetComponent<Health>();
            _characterJump = GetComponent<CharacterJump>();
            if (_character != null)
            {
                _inputManager = _character.LinkedInputManager;
                _condition = _character.ConditionState;
                _movement = _character.MovementState;
            }
        }
    }
}
