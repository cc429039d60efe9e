/*
 * Completes once the level-completed notification arrives. Initialise subscribes to it, and the
 * handler sets the flag and then unsubscribes, so later notifications change nothing. Progress is
 * either 0 or 1, and the progress text is always empty.
 */
using UnityEngine;
using CoreFramework;

namespace Goth
{
    public sealed class SubObjectiveEndLevel : ISubObjective
    {
        #region Variables
        private bool m_isCompleted = false;

        // Cached
        private NotificationService m_notificationService;
        private LocalisationService m_localisationService;
        #endregion

        #region Properties
        public string m_type { get; set; }
        #endregion

        #region Functions
        public void Initialise(LocalDirector localDirector)
        {
            m_type = "EndLevel";
            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_notificationService.AddObserver(GothNotifications.k_completedLevel, OnEndLevel);
            m_localisationService = GlobalDirector.Service<LocalisationService>();
        }

        public bool IsCompleted()
        {
            return m_isCompleted;
        }

        public float GetPercentageProgress()
        {
            return m_isCompleted ? 1f : 0f;
        }

        public string GetProgress()
        {
            return string.Empty;
        }

        public string GetTargetString()
        {
            // The text is the localised entry alone, with no target injected.
            return m_localisationService.GetLocalisedText("Game", "SubObjectiveEndLevel");
        }

        private void OnEndLevel(Notification notification)
        {
            m_isCompleted = true;

            m_notificationService.RemoveObserver(OnEndLevel);
        }
        #endregion
    }
}
