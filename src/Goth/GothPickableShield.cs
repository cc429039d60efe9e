/*
 * Keeps the player's health as PlayerHealth and, after the usual pickup, plays the shield sound
 * and turns the shield on.
 */
namespace Goth
{
    public sealed class GothPickableShield : GothPickable
    {
        // Private data
        private PlayerHealth m_playerHealth;

        protected override void RetrievePlayer(LevelController levelController)
        {
            base.RetrievePlayer(levelController);

            // A direct cast, so it throws if the player's health component is not a PlayerHealth.
            m_playerHealth = (PlayerHealth)m_player.m_healthComponent;
        }

        protected override void Pick()
        {
            base.Pick();

            m_audioService.Play2DSound("ShieldCollect");
            m_playerHealth.AddShield();
        }
    }
}
