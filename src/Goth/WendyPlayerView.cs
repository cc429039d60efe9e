/*
 * Wendy's view plays the landing particle along with the jump, wall-cling, wall-jump and
 * double-jump animations. Each override runs the base trigger first and then starts the particle.
 */
namespace Goth
{
    public sealed class WendyPlayerView : LevelPlayerView
    {
        #region Public Methods

        public override void TriggerJump()
        {
            base.TriggerJump();
            m_particleLand.Play();
        }

        public override void TriggerWallCling()
        {
            base.TriggerWallCling();
            m_particleLand.Play();
        }

        public override void TriggerWallJump()
        {
            base.TriggerWallJump();
            m_particleLand.Play();
        }

        public override void TriggerDoubleJump()
        {
            base.TriggerDoubleJump();
            m_particleLand.Play();
        }

        #endregion
    }
}
