/*
 * Runs the hotel tutorials 1 to 6 in order and tracks where each stands. TriggerTutorial queues a
 * tutorial's commands from the metadata loader into the command processing service and records
 * Started for 2 to 5. SetReadyToContinueTutorial records Ready, cancelling a running renovation
 * first. Encounter flags gate each tutorial on its predecessor, while CheckHotelTutorialProgress
 * and decor-added notifications decide when to trigger. OnCompleteInitialisation must run before
 * the rest, since it resolves every service field.
 */
using System.Collections.Generic;
using CoreFramework;

namespace Goth
{
    public sealed class TutorialService : Service
    {
        /// <summary>
        /// Progress for each tutorial. A tutorial number absent from m_tutorialStates reads as
        /// neither started nor ready.
        /// </summary>
        private enum TutorialState
        {
            None = 0,
            Ready,
            Started
        }

        /// <summary>
        /// Completing this level lets CheckHotelTutorialProgress start the first hotel tutorial.
        /// </summary>
        private const int k_levelUnlockHotel = 7;
        private TutorialDataLoader m_tutorialDataLoader;

        private CommandProcessingService<TutorialCommandProcessor> m_commandProcessing;
        private FirstEncounterService m_encounterService;
        private HotelDataService m_hotelDataService;
        private NotificationService m_notificationService;
        private ProgressionService m_progressionService;

        /// <summary>
        /// Keyed by tutorial number rather than string ID, and held only in memory by this class.
        /// </summary>
        private Dictionary<int, TutorialState> m_tutorialStates = new Dictionary<int, TutorialState>();

        public override void OnCompleteInitialisation()
        {
            // The as cast yields null if the registered loader is not a TutorialDataLoader.
            m_tutorialDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<TutorialData>() as TutorialDataLoader;
            m_commandProcessing = GlobalDirector.Service<CommandProcessingService<TutorialCommandProcessor>>();
            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_encounterService = GlobalDirector.Service<FirstEncounterService>();
            m_hotelDataService = GlobalDirector.Service<HotelDataService>();
            m_progressionService = GlobalDirector.Service<ProgressionService>();

            // The decor observer is only needed until "TutorialHotel6" has been encountered. Once
            // it has, later launches never subscribe, so OnNewDecorAdded cannot start tutorials 4
            // to 6 from decor events.
            bool sixthTutorialEncountered = m_encounterService.IsEncountered("TutorialHotel6");
            if (sixthTutorialEncountered == false)
            {
                m_notificationService.AddObserver(GothNotifications.k_tutorialNewDecorAdded, OnNewDecorAdded);
            }

            m_commandProcessing.SetEnabled(true);
        }

        public void TriggerTutorial(string tutorialID)
        {
            // A repeat trigger logs an error and queues nothing.
            if (m_encounterService.IsEncountered(tutorialID))
            {
                UnityEngine.Debug.LogErrorFormat("Tutorial has already been encountered: {0}", tutorialID);
                return;
            }

            // Only 2 to 5 get a Started state; 1, 6 and any other ID are queued with no state
            // recorded.
            if (string.Equals(tutorialID, "TutorialHotel2"))
            {
                m_tutorialStates.AddOrUpdate(2, TutorialState.Started);
            }
            else if (string.Equals(tutorialID, "TutorialHotel3"))
            {
                m_tutorialStates.AddOrUpdate(3, TutorialState.Started);
            }
            else if (string.Equals(tutorialID, "TutorialHotel4"))
            {
                m_tutorialStates.AddOrUpdate(4, TutorialState.Started);
            }
            else if (string.Equals(tutorialID, "TutorialHotel5"))
            {
                m_tutorialStates.AddOrUpdate(5, TutorialState.Started);
            }

            // With no loader entry nothing is queued, though a Started state set above is kept.
            TutorialData data = m_tutorialDataLoader.GetItem(tutorialID);
            if (data != null)
            {
                m_commandProcessing.QueueCommands(data.m_commands);
            }
        }

        public void SetReadyToContinueTutorial(int tutorialID, bool state)
        {
            // False resets any tutorial number to None, whatever its state.
            if (!state)
            {
                m_tutorialStates.AddOrUpdate(tutorialID, TutorialState.None);
                return;
            }

            // For 2 and 3, Ready is set at once, even right after a cancel is posted. IDs outside
            // 2 to 6 with state true change nothing.
            if (tutorialID == 2 || tutorialID == 3)
            {
                // The cancel is posted as a notification; the observers of
                // k_tutorialCancelRenovation do the cancelling.
                if (m_hotelDataService.RenovationInProgress())
                {
                    m_notificationService.PostNotification(GothNotifications.k_tutorialCancelRenovation);
                }
                m_tutorialStates.AddOrUpdate(tutorialID, TutorialState.Ready);
            }
            else if (tutorialID == 4)
            {
                // For 4, 5 and 6 a running renovation is cancelled and Ready is deferred. When
                // NewDecorAdded arrives, this method runs again and re-checks RenovationInProgress
                // before setting Ready, which also removes the deferred observer.
                if (m_hotelDataService.RenovationInProgress())
                {
                    m_notificationService.PostNotification(GothNotifications.k_tutorialCancelRenovation);
                    m_notificationService.AddObserver(GothNotifications.k_tutorialNewDecorAdded, TriggerReadyToContinueTutorial4);
                }
                else
                {
                    m_notificationService.RemoveObserver(TriggerReadyToContinueTutorial4);
                    m_tutorialStates.AddOrUpdate(4, TutorialState.Ready);
                }
            }
            else if (tutorialID == 5)
            {
                if (m_hotelDataService.RenovationInProgress())
                {
                    m_notificationService.PostNotification(GothNotifications.k_tutorialCancelRenovation);
                    m_notificationService.AddObserver(GothNotifications.k_tutorialNewDecorAdded, TriggerReadyToContinueTutorial5);
                }
                else
                {
                    m_notificationService.RemoveObserver(TriggerReadyToContinueTutorial5);
                    m_tutorialStates.AddOrUpdate(5, TutorialState.Ready);
                }
            }
            else if (tutorialID == 6)
            {
                if (m_hotelDataService.RenovationInProgress())
                {
                    m_notificationService.PostNotification(GothNotifications.k_tutorialCancelRenovation);
                    m_notificationService.AddObserver(GothNotifications.k_tutorialNewDecorAdded, TriggerReadyToContinueTutorial6);
                }
                else
                {
                    m_notificationService.RemoveObserver(TriggerReadyToContinueTutorial6);
                    m_tutorialStates.AddOrUpdate(6, TutorialState.Ready);
                }
            }
        }

        public bool HasTutorialStarted(int tutorialID)
        {
            bool success = false;
            // A missing key returns false rather than throwing, and only Started gives true.
            if (m_tutorialStates.ContainsKey(tutorialID))
            {
                success = (m_tutorialStates[tutorialID] == TutorialState.Started);
            }

            return success;
        }

        public bool IsReadyToContinueTutorial(int tutorialID)
        {
            bool success = false;
            if (m_tutorialStates.ContainsKey(tutorialID))
            {
                success = (m_tutorialStates[tutorialID] == TutorialState.Ready);
            }

            return success;
        }
        
        /// <summary>
        /// Walks the chain in order, triggering each tutorial when its predecessor is encountered
        /// and it is not. Tutorial 6 is never started here, only from decor notifications.
        /// </summary>
        public void CheckHotelTutorialProgress()
        {
            if (!m_encounterService.IsEncountered("TutorialHotel1") && m_progressionService.IsLevelCompleted(k_levelUnlockHotel))
            {
                m_encounterService.SetEncountered("HotelUnlockLevelCompleted", false);
                TriggerTutorial("TutorialHotel1");
            }

            if (m_encounterService.IsEncountered("TutorialHotel1") && !m_encounterService.IsEncountered("TutorialHotel2"))
            {
                TriggerTutorial("TutorialHotel2");
            }

            if (m_encounterService.IsEncountered("TutorialHotel2") && !m_encounterService.IsEncountered("TutorialHotel3"))
            {
                TriggerTutorial("TutorialHotel3");
            }

            if (m_encounterService.IsEncountered("TutorialHotel3") && !m_encounterService.IsEncountered("TutorialHotel4"))
            {
                // Tutorial 4 waits out a renovation: it starts when none is running or the
                // remaining time is zero or less. With 30 seconds left, nothing is triggered on
                // this call.
                if (!m_hotelDataService.RenovationInProgress())
                {
                    TriggerTutorial("TutorialHotel4");
                }
                else
                {
                    float remainingTime = m_hotelDataService.GetRenovationTimeRemaining();
                    if (remainingTime <= 0f)
                    {
                        TriggerTutorial("TutorialHotel4");
                    }
                }
            }

            if (m_encounterService.IsEncountered("TutorialHotel4") && !m_encounterService.IsEncountered("TutorialHotel5"))
            {
                TriggerTutorial("TutorialHotel5");
            }
        }

        private void OnNewDecorAdded(Notification notification)
        {
            // Each check skips a tutorial already Started; tutorial 6 is also skipped once it is
            // Ready.
            if (!HasTutorialStarted(4) && m_encounterService.IsEncountered("TutorialHotel3") && !m_encounterService.IsEncountered("TutorialHotel4"))
            {
                TriggerTutorial("TutorialHotel4");
            }

            if (!HasTutorialStarted(5) && m_encounterService.IsEncountered("TutorialHotel4") && !m_encounterService.IsEncountered("TutorialHotel5"))
            {
                TriggerTutorial("TutorialHotel5");
            }
            if (!HasTutorialStarted(6) && !IsReadyToContinueTutorial(6) && m_encounterService.IsEncountered("TutorialHotel5") && !m_encounterService.IsEncountered("TutorialHotel6"))
            {
                TriggerTutorial("TutorialHotel6");
            }
        }

        /// <summary>
        /// These wrappers fit the notification signature. Once SetReadyToContinueTutorial finds no
        /// renovation, it removes the matching wrapper.
        /// </summary>
        private void TriggerReadyToContinueTutorial4(Notification notification)
        {
            SetReadyToContinueTutorial(4, true);
        }

        private void TriggerReadyToContinueTutorial5(Notification notification)
        {
            SetReadyToContinueTutorial(5, true);
        }

        private void TriggerReadyToContinueTutorial6(Notification notification)
        {
            SetReadyToContinueTutorial(6, true);
        }
    }
}
