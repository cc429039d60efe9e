/*
 * Controller for the static spiked enemy. It supplies the view's DamageOnTouch to the base
 * controller and, while listening, sends the view back to idle whenever the player-killed
 * notification arrives.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;

namespace Goth {
    public sealed class StaticSpikedEnemyController : EnemyController {
        StaticSpikedEnemyView m_view;

        public StaticSpikedEnemyController(LocalDirector localDirector, LevelController levelController, StaticSpikedEnemyView view, EnemyModel model, Character character, EnemyData data, EnemySpawnImportData importData) :
            base(localDirector, levelController, view, model, character, data, importData) {
            m_view = view;
        }

        protected override void StartEventListening() {
            base.StartEventListening();
            m_notificationService.AddObserver(GothNotifications.k_playerKilled, OnPlayerKilled);
        }

        protected override void StopEventListening() {
            base.StopEventListening();
            // The observer is removed only when m_notificationService is set.
            if (m_notificationService != null)
                m_notificationService.RemoveObserver(OnPlayerKilled);
        }

        protected override DamageOnTouch GetDamageOnTouchRef() {
            return m_view.DamageOnTouch;
        }

        void OnPlayerKilled(Notification notification) {
            // TriggerIdle also clears the view's m_attacking flag, so the next radius callback can
            // attack again.
            m_view.TriggerIdle();
        }
    }
}
