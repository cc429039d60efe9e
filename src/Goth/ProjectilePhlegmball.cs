/*
 * Plays an impact sound where the phlegm ball dies, by listening to the death event of the Health
 * component that the attribute requires.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    [RequireComponent(typeof(Health))]
    public sealed class ProjectilePhlegmball : ProjectileView
    {
        private Health m_health = null;
        private GothAudioService m_audioService = null;

        private void Awake()
        {
            m_health = gameObject.GetComponentOrAssert<Health>();
            m_health.OnDeath += OnDeath;

            // This is a direct cast, so it throws if the registered audio service is not a
            // GothAudioService.
            m_audioService = (GothAudioService)GlobalDirector.Service<AudioService>();
        }

        private void OnDestroy()
        {
            if (m_health != null)
            {
                m_health.OnDeath -= OnDeath;
            }
        }

        private void OnDeath(Health.CauseOfDeath causeOfDeath)
        {
            var eventPosition = transform.position;
            // Depth is dropped so the sound sits on the z = 0 plane.
            eventPosition.z = 0;
            m_audioService.Play3DSound("PhlegmBallImpact", eventPosition, audioGroup: GothAudioService.AudioGroup.Positional);
        }
    }
}
