/*
 * After the usual pickup, starts the player's coin multiplier for the item's timer duration.
 */
namespace Goth
{
    public sealed class GothPickableCoinMultiplier : GothPickable
    {
        protected override void Pick()
        {
            base.Pick();
            m_player.SetCoinMultiplierDuration(m_data.m_timer);
        }
    }
}
