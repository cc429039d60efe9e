/*
 * Plays a destruction sound where this projectile dies; it hooks the Health component's death
 * event in Awake and unhooks it in OnDestroy.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    [RequireComponent(typeof(Health))]
    public sealed class ProjectileShootingEnemy : ProjectileView
    {
        private Health m_health = null;
        private GothAudioService m_audioService = null;

        private void Awake()
        {
            m_health = gameObject.GetComponentOrAssert<Health>();
            m_health.OnDeath += OnDeath;

            // This is a direct cast, so a registered audio service of another type throws here.
            m_audioService = (GothAudioService) GlobalDirector.Service<AudioService>();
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
            // Depth is zeroed so the sound sits on the z = 0 plane.
            eventPosition.z = 0;
            m_audioService.Play3DSound("ShooterEnemyProjectileDestroyed", eventPosition, audioGroup: GothAudioService.AudioGroup.Positional);
        }
    }
}
