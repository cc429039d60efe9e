/*
 * Delivers integer-keyed notifications to delegates, where each notification ID maps to a list of
 * observers that PostNotification calls in the order they were added. Removals requested while a
 * post is running go into two pending lists instead of changing observer lists directly. Those
 * lists are applied at the end of each post, on ServiceUpdate, or straight away when no post is
 * under way. m_isPosting is saved and restored around each post, so a handler can post another
 * notification without clearing the flag for the outer post.
 */
using System.Collections.Generic;

namespace CoreFramework{
    /// <summary>
    /// Value handed to each observer: the ID that selects the observers, an optional sender and an
    /// optional data dictionary, both null when the short PostNotification overloads are used.
    /// </summary>
    public struct Notification{
        public int m_notificationID;
        public object m_sender;
        public Dictionary<string, object> m_data;

        public Notification(int notificationID, object sender, Dictionary<string, object> data){
            m_notificationID = notificationID;
            m_data = data;
            m_sender = sender;
        }//constructor
    }//Notification

    public sealed class NotificationService: Service {
        #region Fields
        public delegate void NotificationDelegate(Notification notification);
        /// <summary>
        /// Observers per notification ID; the same delegate may be added more than once and is then
        /// called once per entry.
        /// </summary>
        private Dictionary<int, List<NotificationDelegate>> m_notificationDictionary = new Dictionary<int, List<NotificationDelegate>>();
        private bool m_isPosting;
        /// <summary>
        /// Delegates queued to be removed from every notification ID's list.
        /// </summary>
        private List<NotificationDelegate> m_observersToBeRemoved = new List<NotificationDelegate>();
        /// <summary>
        /// ID and delegate pairs queued to be removed from that one ID's list only.
        /// </summary>
        private List<KeyValuePair<int, NotificationDelegate>> m_observersToBeRemovedForNotification = new List<KeyValuePair<int, NotificationDelegate>>();
        #endregion

        #region Service Methods
        public override void ServiceUpdate () {
            RemoveAllPendingObservers();
        }
        #endregion

        #region Public Methods
        public void PostNotification (Notification notification) {
            // The previous flag is restored afterwards, so a nested post from inside a handler
            // leaves the outer post still marked as posting.
            bool isPostingState = m_isPosting;

            m_isPosting = true;

            if (m_notificationDictionary.ContainsKey(notification.m_notificationID)) {
                // Loops over a copy, so handlers that add observers for this ID during delivery
                // don't disturb the loop; those new observers are first called on the next post.
                foreach (NotificationDelegate notificationDelegate in new List<NotificationDelegate>(m_notificationDictionary[notification.m_notificationID])) {
                    if(notificationDelegate != null) {
                        notificationDelegate(notification);
                    }
                }
            }

            m_isPosting = isPostingState;

            // Applies removals that handlers queued during this delivery.
            RemoveAllPendingObservers();
        }

        public void PostNotification(int notificationID) {
            Notification notification = new Notification(notificationID, null, null);
            PostNotification (notification);
            RemoveAllPendingObservers();
        }

        public void PostNotification(int notificationID, object sender) {
            Notification notification = new Notification(notificationID, sender, null);
            PostNotification (notification);
            RemoveAllPendingObservers();
        }

        public void PostNotification(int notificationID, object sender, Dictionary<string, object> data) {
            Notification notification = new Notification(notificationID, sender, data);
            PostNotification (notification);
            RemoveAllPendingObservers();
        }

        public void AddObserver(int notificationID, NotificationDelegate notificationDelegate){
            // If we don't have any observers for this message yet, create a new list
            if(!m_notificationDictionary.ContainsKey(notificationID)){
                m_notificationDictionary[notificationID] = new List<NotificationDelegate>();
            }
            m_notificationDictionary[notificationID].Add(notificationDelegate);
        }

        /// <summary>
        /// Queues every observer currently listed for the ID, then removes them together unless a
        /// post is under way; the ID keeps an empty list in the dictionary.
        /// </summary>
        public void RemoveAllObserversForNotificationID(int notificationID) {
            if(m_notificationDictionary.ContainsKey(notificationID)) {
                m_notificationDictionary[notificationID].ForEach (observerItem => {
                    m_observersToBeRemovedForNotification.Add(new KeyValuePair<int, NotificationDelegate>(notificationID, observerItem));
                });
            }

            if(!m_isPosting){
                RemovePendingObserversForNotification();
            }
        }

        /// <summary>
        /// Removes the delegate from every ID's list, either at once when idle or after the current
        /// post.
        /// </summary>
        public void RemoveObserver(NotificationDelegate notificationDelegate){
            m_observersToBeRemoved.Add(notificationDelegate);
            if(!m_isPosting){
                RemovePendingObservers();
            }
        }

        public void RemoveObserver(int notificationID, NotificationDelegate notificationDelegate) {
            m_observersToBeRemovedForNotification.Add(new KeyValuePair<int, NotificationDelegate>(notificationID, notificationDelegate));
            if(!m_isPosting) {
                RemovePendingObserversForNotification();
            }
        }
        #endregion

        #region Private Methods
        private void RemoveAllPendingObservers() {
            RemovePendingObservers();
            RemovePendingObserversForNotification();
        }

        private void RemovePendingObservers(){
            if(m_observersToBeRemoved.Count > 0){
                m_observersToBeRemoved.ForEach(observerToBeRemoved => {
                    foreach(KeyValuePair<int, List<NotificationDelegate>> item  in m_notificationDictionary){
                        // RemoveAll compares by delegate equality and drops every copy, so one
                        // call undoes several AddObserver calls for the same delegate.
                        item.Value.RemoveAll(listItem => listItem == observerToBeRemoved);
                    }
                });
                m_observersToBeRemoved.Clear();
            }
        }

        private void RemovePendingObserversForNotification() {
            if(m_observersToBeRemovedForNotification.Count > 0) {
                m_observersToBeRemovedForNotification.ForEach(observerToBeRemoved => {
                    // Pairs for IDs that were never registered are skipped, and the pending list
                    // is cleared either way.
                    if(m_notificationDictionary.ContainsKey(observerToBeRemoved.Key)) {
                        m_notificationDictionary[observerToBeRemoved.Key].RemoveAll(listItem => listItem == observerToBeRemoved.Value);
                    }
                });
                m_observersToBeRemovedForNotification.Clear();
            }
        }
        #endregion
    }//NotificationService
}
