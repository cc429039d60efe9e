/*
 * Pauses and resumes a level by setting Time.timeScale and telling each registered IPausable. It
 * can be driven by direct calls or by the pause-level and unpause-level notifications it
 * subscribes to once initialisation completes. Pause does nothing when the level is already
 * paused, when there is no player, when the player's health is zero or below, or when the player's
 * condition is Dead or Respawn. Unpause does nothing unless the level is paused.
 */
using System.Collections.Generic;
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public sealed class PauseService : Service
    {
        #region Variables
        private bool m_paused = false;

        // Cached
        private NotificationService m_notificationService;
        private List<IPausable> m_pausables = new List<IPausable>();
        #endregion

        #region Service
        public override void OnCompleteInitialisation()
        {
            base.OnCompleteInitialisation();
            
            m_notificationService = GlobalDirector.Service<NotificationService>();
            // OnUnregister removes these observers through the service cached here, so it depends
            // on OnCompleteInitialisation having run first.
            m_notificationService.AddObserver(GothNotifications.k_pauseLevel, TriggerPause);
            m_notificationService.AddObserver(GothNotifications.k_unpauseLevel, TriggerUnpause);
        }

        public override void OnUnregister()
        {
            m_notificationService.RemoveObserver(TriggerPause);
            m_notificationService.RemoveObserver(TriggerUnpause);
        }
        #endregion

        #region Functions
        public void Pause()
        {
            if (m_paused)
            {
                Debug.LogWarning("Level is already paused");
                return;
            }

            var player = LevelManager.Instance.Player;
            if (player == null)
            {
                return;
            }
            if (player._health.CurrentHealth <= 0)
            {
                return;
            }
            if (player.ConditionState.CurrentState == MoreMountains.CorgiEngine.CharacterStates.CharacterConditions.Dead)
            {
                return;
            }
            if (player.ConditionState.CurrentState == MoreMountains.CorgiEngine.CharacterStates.CharacterConditions.Respawn)
            {
                return;
            }

            // The flag is set before the pausables are told, so a Pause call made from inside
            // OnPaused warns and returns.
            m_paused = true;

            foreach (var pausable in m_pausables)
            {
                pausable.OnPaused();
            }

            // With a time scale of 0, Time.deltaTime is 0, so the LevelTimeService clock also
            // stops while the level is paused.
            Time.timeScale = 0;
        }

        public void Unpause()
        {
            if (!m_paused)
            {
                return;
            }
            
            m_paused = false;

            foreach (var pausable in m_pausables)
            {
                pausable.OnUnpaused();
            }

            
            // The time scale is restored to 1, not to whatever it was before Pause.
            Time.timeScale = 1;
        }

        /// <summary>
        /// A pausable added twice is notified twice, and each RemovePausable call removes only one
        /// entry.
        /// </summary>
        public void AddPausable(IPausable pausable, GameObject context)
        {
            m_pausables.Add(pausable);
        }

        public void RemovePausable(IPausable pausable)
        {
            bool wasRemoved = m_pausables.Remove(pausable);

            if (!wasRemoved)
            {
                Debug.LogWarning("Pause service does not contain this pausable to remove");
            }
        }

        void TriggerPause(Notification notification)
        {
            Pause();
        }

        void TriggerUnpause(Notification notification)
        {
            Unpause();
        }
        #endregion
    }
}
