/*
 * After the usual pickup, plays the heart sound and heals the player by one point.
 */
namespace Goth
{
    public sealed class GothPickableExtraLife : GothPickable
    {
        protected override void Pick()
        {
            base.Pick();

            m_audioService.Play2DSound("HeartCollect");
            m_player.m_healthComponent.Heal(1);
        }
    }
}
