// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the Health component (damage, invincibility, death and revive).
using System;
using System.Collections;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// The health of a character or object. Damage lowers it (unless invulnerable), raises
    /// OnHealthChanged and MMDamageTakenEvent, opens the invincibility window and kills at zero.
    /// Kill sets the character Dead and raises OnDeath(cause) after the health is at zero. Revive
    /// restores the initial health and raises OnRevive.
    /// </summary>
    public class Health : MonoBehaviour
    {
        /// why a character died
        public enum CauseOfDeath
        {
            Generic,
            Crush,
            Slime
        }

        /// the health the object starts and revives with
        public int InitialHealth = 10;
        /// the most health Heal can give
        public int MaximumHealth = 10;
        /// the health a health boost adds
        public int DefaultHealth = 10;
        /// seconds of invulnerability after each hit (0 for none)
        public float InvincibilityDuration = 0f;
        /// while true, Damage does nothing
        public bool Invulnerable = false;

        public int CurrentHealth { get; protected set; }

        public event Action<CauseOfDeath> OnDeath;
        public event Action OnRevive;
        public event Action<int> OnHealthChanged;

        protected Character _character;
        /// set once Damage, Heal, Kill or Revive has changed the health, so Start keeps it
        protected bool _healthSet;
        protected bool _dead;
        /// the condition used when there is no Character on the object
        protected CharacterStates.CharacterConditions _condition = CharacterStates.CharacterConditions.Normal;

        protected virtual void Awake()
        {
            Initialization();
            CurrentHealth = InitialHealth;
        }

        protected virtual void Start()
        {
            Initialization();
            // The initial health may have been set after Awake; it applies unless the health has
            // already been changed.
            if (!_healthSet)
            {
                CurrentHealth = InitialHealth;
            }
        }

        protected virtual void Initialization()
        {
            _character = GetComponent<Character>();
            if (_character == null)
            {
                _character = GetComponentInParent<Character>();
            }
        }

        /// <summary>
        /// Takes damage from the instigator. Ignored while Invulnerable or at zero health.
        /// </summary>
        public virtual void Damage(int damage, GameObject instigator)
        {
            if (Invulnerable || CurrentHealth <= 0)
            {
                return;
            }
            if (_character == null)
            {
                Initialization();
            }

            _healthSet = true;
            CurrentHealth = Mathf.Max(0, CurrentHealth - damage);
            RaiseHealthChanged();

            MMEventManager.TriggerEvent(new MMDamageTakenEvent(_character, CurrentHealth, damage));

            if (InvincibilityDuration > 0f && CurrentHealth > 0)
            {
                DamageDisabled();
                StartCoroutine(DamageEnabled(InvincibilityDuration));
            }

            if (CurrentHealth <= 0)
            {
                Kill();
            }
        }

        /// <summary>
        /// Kills at once: health to zero, the character Dead, then OnDeath(cause). Ignored when
        /// already dead.
        /// </summary>
        public virtual void Kill(CauseOfDeath causeOfDeath = CauseOfDeath.Generic)
        {
            if (_dead)
            {
                return;
            }
            if (_character == null)
            {
                Initialization();
            }

            _dead = true;
            _healthSet = true;
            bool changed = CurrentHealth != 0;
            CurrentHealth = 0;
            if (changed)
            {
                RaiseHealthChanged();
            }

            DamageDisabled();
            SetCondition(CharacterStates.CharacterConditions.Dead);

            Action<CauseOfDeath> onDeath = OnDeath;
            if (onDeath != null)
            {
                onDeath(causeOfDeath);
            }
        }

        /// <summary>
        /// Back to the initial health, damageable, Normal; raises OnHealthChanged and OnRevive.
        /// </summary>
        public virtual void Revive()
        {
            if (_character == null)
            {
                Initialization();
            }

            _dead = false;
            _healthSet = true;
            CurrentHealth = InitialHealth;
            DamageEnabled();
            SetCondition(CharacterStates.CharacterConditions.Normal);
            RaiseHealthChanged();
            RaiseRevive();
        }

        /// <summary>
        /// Adds health, up to MaximumHealth, and raises OnHealthChanged.
        /// </summary>
        public virtual void Heal(int health)
        {
            _healthSet = true;
            CurrentHealth = Mathf.Min(CurrentHealth + health, MaximumHealth);
            RaiseHealthChanged();
        }

        /// <summary>
        /// Makes the object invulnerable.
        /// </summary>
        public virtual void DamageDisabled()
        {
            Invulnerable = true;
        }

        /// <summary>
        /// Makes the object damageable again.
        /// </summary>
        public virtual void DamageEnabled()
        {
            Invulnerable = false;
        }

        /// <summary>
        /// Makes the object damageable again after a delay (run as a coroutine).
        /// </summary>
        public virtual IEnumerator DamageEnabled(float delay)
        {
            yield return new WaitForSeconds(delay);
            Invulnerable = false;
        }

        /// <summary>
        /// The character's condition (or this object's own, when it has no Character).
        /// </summary>
        public virtual CharacterStates.CharacterConditions GetConditionState()
        {
            if (_character == null)
            {
                Initialization();
            }
            if (_character != null && _character.ConditionState != null)
            {
                return _character.ConditionState.CurrentState;
            }
            return _condition;
        }

        /// <summary>
        /// Puts the character into the Respawn condition: the next hit sends it back to its
        /// checkpoint instead of only hurting it.
        /// </summary>
        public virtual void SetRespawnStateCondition()
        {
            if (_character == null)
            {
                Initialization();
            }
            SetCondition(CharacterStates.CharacterConditions.Respawn);
        }

        /// <summary>
        /// Called by Character.RespawnAt: a dead object is revived; a living one keeps its health,
        /// becomes damageable and raises OnRevive.
        /// </summary>
        internal void Respawned()
        {
            if (_dead || CurrentHealth <= 0)
            {
                Revive();
                return;
            }

            DamageEnabled();
            SetCondition(CharacterStates.CharacterConditions.Normal);
            RaiseRevive();
        }

        protected void SetCondition(CharacterStates.CharacterConditions condition)
        {
            _condition = condition;
            if (_character != null && _character.ConditionState != null)
            {
                _character.ConditionState.ChangeState(condition);
            }
        }

        protected void RaiseHealthChanged()
        {
            Action<int> onHealthChanged = OnHealthChanged;
            if (onHealthChanged != null)
            {
                onHealthChanged(CurrentHealth);
            }
        }

        protected void RaiseRevive()
        {
            Action onRevive = OnRevive;
            if (onRevive != null)
            {
                onRevive();
            }
        }
    }
}
