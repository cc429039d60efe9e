// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the character and damage events sent through MMEventManager.
namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// A character did something (jumped, activated a button).
    /// </summary>
    public struct MMCharacterEvent
    {
        public MMCharacterEventTypes EventType;

        public MMCharacterEvent(MMCharacterEventTypes eventType)
        {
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
        /// the health left after the hit
        public float CurrentHealth;
        public float DamageCaused;

        public MMDamageTakenEvent(Character affectedCharacter, float currentHealth, float damageCaused)
        {
            AffectedCharacter = affectedCharacter;
            CurrentHealth = currentHealth;
            DamageCaused = damageCaused;
        }
    }
}
