// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the character's condition and movement states.
namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// The states a Character's ConditionState and MovementState machines hold.
    /// </summary>
    public class CharacterStates
    {
        /// what the character is allowed to do
        public enum CharacterConditions
        {
            Normal,
            Paused,
            Dead,
            /// hit by a pit or gap: the character goes back to its checkpoint
            Respawn
        }

        /// what the character is doing
        public enum MovementStates
        {
            Idle,
            Walking,
            Running,
            Jumping,
            DoubleJumping,
            Falling,
            WallClinging,
            WallJumping,
            Sliding,
            Bouncing
        }
    }
}
