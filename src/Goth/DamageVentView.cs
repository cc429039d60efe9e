/*
 * A vent that enables its DamageOnTouch only while the vent is active, and writes a vent death
 * type to analytics each time that component reports a touch start. The handler is subscribed in
 * Initialise and removed in OnDestroy.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;
using CoreFramework;

namespace Goth
{
    /// <summary>
    /// Damage inducing vent obstacle
    /// </summary>
    public sealed class DamageVentView : VentView
    {
        [SerializeField]
        private DamageOnTouch m_damageOnTouch = null;

        private AnalyticsService m_analyticsService = null;

        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();
        }

        #endregion

        private void OnDestroy()
        {
            // Setting the field to null after unsubscribing means a second pass does nothing.
            if (m_damageOnTouch != null)
            {
                m_damageOnTouch.OnStartTouch -= OnStartTouch;
                m_damageOnTouch = null;
            }
        }

        public override void Initialise(ObstacleController obstacleController, ObstacleImportData importData)
        {
            // Subscribes before the base set-up; OnStartTouch uses the analytics service fetched
            // on the next line.
            m_damageOnTouch.OnStartTouch += OnStartTouch;
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();
            base.Initialise(obstacleController, importData);
        }

        public override void SetActive(bool state)
        {
            base.SetActive(state);
            // Damage is switched along with the vent, so a closed vent deals no damage.
            m_damageOnTouch.enabled = state;
        }

        private void OnStartTouch()
        {
            m_analyticsService.LogParameter("deathType", "ventObstacle");
        }
    }
}
