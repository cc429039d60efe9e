/*
 * Hides Hank's hand-held object when a projectile animation is triggered and shows it again on the
 * weapon-reload notification or on revive.
 */
using UnityEngine;
using CoreFramework;

namespace Goth
{
    public sealed class HankPlayerView : LevelPlayerView
    {
        [SerializeField]
        private GameObject m_objectHand = default;
        private NotificationService m_notificationService = null;

        protected override void Awake()
        {
            base.Awake();
        }
        public override void Dispose()
        {
            base.Dispose();
            if (m_notificationService != null)
            {
                // The null check covers a Dispose that runs before Initialise has fetched the
                // service.
                m_notificationService.RemoveObserver(OnWeaponReloaded);
            }
        }
        public override void Initialise()
        {
            base.Initialise();
            // Subscribed here and removed in Dispose, so Initialise must run for reload
            // notifications to reach this view.
            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_notificationService.AddObserver(GothNotifications.k_weaponReload, OnWeaponReloaded);
        }
        public override void TriggerProjectile(System.Action callback = null)
        {
            base.TriggerProjectile(callback);
            // The object stays hidden until a k_weaponReload notification or OnRevive shows it
            // again.
            m_objectHand.SetActive(false);
        }
        public override void TriggerIdleProjectile(System.Action callback = null)
        {
            base.TriggerIdleProjectile(callback);
            m_objectHand.SetActive(false);
        }
        public override void OnRevive()
        {
            base.OnRevive();
            m_objectHand.SetActive(true);
        }
        private void OnWeaponReloaded(Notification notification)
        {
            if (m_objectHand != null)
            {
                m_objectHand.SetActive(true);
            }
        }
    }
}
