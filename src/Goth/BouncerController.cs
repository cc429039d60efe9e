/*
 * Drives a spring-like bouncer. Construction sets the jump boost on the view's jumper, subscribes
 * to its bounce event and starts the idle animation. Each bounce plays the attack animation and a
 * spring sound, and disposal unsubscribes.
 */
using CoreFramework;
using CoreFramework.Json;

namespace Goth
{
    public sealed class BouncerController : Entity
    {
        private const float k_jumpBoost = 20.4f;

        private BouncerView m_view = null;
        private GothAudioService m_audioService = null;

        public BouncerController(LocalDirector localDirector, BouncerView view) : base(localDirector)
        {
            m_view = view;

            m_view.Jumper.JumpPlatformBoost = k_jumpBoost;
            m_view.Jumper.OnBounced += OnBounced;

            m_view.TriggerIdle();

            // This is cast with as, so the field is null if the registered audio service is not
            // the Goth subclass.
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
        }

        public override void OnEntityDispose()
        {
            base.OnEntityDispose();

            if (m_view != null)
            {
                m_view.Jumper.OnBounced -= OnBounced;
            }
        }

        private void OnBounced(MoreMountains.CorgiEngine.CorgiController controller)
        {
            m_view.TriggerAttack();

            m_audioService.Play2DSound("SpringBounce");
        }
    }
}
