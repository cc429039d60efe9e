// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the character and damage events sent through MMEventManager.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// A character did something (jumped, activated a button).
    /// </summary>
    public struct MMCharacterEvent
    {
        public Character TargetCharacter;
        public MMCharacterEventTypes EventType;

        public MMCharacterEvent(Character character, MMCharacterEventTypes eventType)
        {
            TargetCharacter = character;
            EventType = eventType;
        }
    }

    /// <summary>
    /// A Health took damage. Raised by Health.Damage after the health was lowered.
    /// </summary>
    public struct MMDamageTakenEvent
    {
        /// the character the damaged Health belongs to (null for objects that are not characters)
        public Character AffectedCharacter;
        public GameObject Instigator;
        /// the health left after the hit
        public float CurrentHealth;
        public float DamageCaused;
        public float PreviousHealth;

        public MMDamageTakenEvent(Character affectedCharacter, GameObject instigator, float currentHealth, float damageCaused, float previousHealth)
        {
            AffectedCharacter = affectedCharacter;
            Instigator = instigator;
            CurrentHealth = currentHealth;
            DamageCaused = damageCaused;
            PreviousHealth = previousHealth;
        }
    }
}
