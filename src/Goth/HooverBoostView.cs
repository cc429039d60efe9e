/*
 * Plays the Hoover boost's looping magnet sound and keeps it in step with game events. The first
 * PlaySfx call fetches the audio and notification services and subscribes to them. Audio pause and
 * resume mute and unmute the loop, level completion and player death stop it, and a revive starts
 * a fresh loop. OnDestroy stops the sound and removes each subscription made here.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class HooverBoostView : MonoBehaviour
    {
        #region Public methods

        public void PlaySfx()
        {
            if (m_audioService == null)
            {
                // The null checks make subscription happen once, so repeated PlaySfx calls add no
                // duplicate handlers.
                m_audioService = GlobalDirector.Service<CoreFramework.AudioService>() as GothAudioService;
                m_audioService.OnAudioPaused += OnAudioPaused;
                m_audioService.OnAudioResume += OnAudioResume;
            }

            if (m_notificationService == null)
            {
                // The audio service is fetched before these observers are added, so
                // OnPlayerRevived can use it.
                m_notificationService = GlobalDirector.Service<NotificationService>();
                m_notificationService.AddObserver(GothNotifications.k_completedLevel, OnLevelCompleted);
                m_notificationService.AddObserver(GothNotifications.k_playerKilled, OnPlayerKilled);
                m_notificationService.AddObserver(GothNotifications.k_playerRevived, OnPlayerRevived);
            }

            m_loopingAudio = m_audioService.Play2DSound("MagnetActiveLoop");
        }

        public void StopSfx()
        {
            if (m_loopingAudio != null)
            {
                // The handle is kept after stopping, so later pause or resume events still call
                // Mute or Unmute on it.
                m_loopingAudio.Stop();
            }
        }

        #endregion // Public methods

        #region MonoBehaviour overrides

        private void OnDestroy()
        {
            StopSfx();

            if (m_audioService != null)
            {
                m_audioService.OnAudioPaused -= OnAudioPaused;
                m_audioService.OnAudioResume -= OnAudioResume;
                m_audioService = null;
            }

            if (m_notificationService != null)
            {
                // Unregistering here stops the services from calling back into this destroyed
                // component.
                m_notificationService.RemoveObserver(OnLevelCompleted);
                m_notificationService.RemoveObserver(OnPlayerKilled);
                m_notificationService.RemoveObserver(OnPlayerRevived);
            }
        }

        #endregion // MonoBehaviour overrides

        #region Private methods

        private void OnAudioPaused()
        {
            if (m_loopingAudio != null)
            {
                m_loopingAudio.Mute();
            }
        }

        private void OnAudioResume()
        {
            if (m_loopingAudio != null)
            {
                m_loopingAudio.Unmute();
            }
        }

        private void OnLevelCompleted(Notification notification)
        {
            StopSfx();
        }

        private void OnPlayerKilled(Notification notification)
        {
            StopSfx();
        }

        private void OnPlayerRevived(Notification notification)
        {
            // Stores a new loop in place of the old handle; when a death came first, StopSfx has
            // already stopped the earlier loop.
            m_loopingAudio = m_audioService.Play2DSound("MagnetActiveLoop");
        }

        #endregion // Private methods

        #region Fields

        private GothAudioService m_audioService = null;
        private NotificationService m_notificationService = null;
        private AudioAdapter m_loopingAudio = null;

        #endregion Fields
    }
}
