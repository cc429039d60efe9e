/*
 * Runs spike obstacle behaviour. A countdown timer, drawn at random from the view's TimeRange,
 * triggers a random sparkle on the view each time it expires. Touching the spikes logs a spike
 * death type to analytics through the DamageOnTouch start-touch event.
 */
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public sealed class SpikesController : ObstacleController
    {
        private float m_timer;
        private RangeFloat m_timeRange;

        private SpikesView m_view;
        private DamageOnTouch m_damageOnTouch;
        private AnalyticsService m_analyticsService;

        public SpikesController(LocalDirector localDirector, SpikesView view, ObstacleImportData importData, ObstacleData obstacleData) : base(localDirector, view, importData, obstacleData)
        {
            m_view = view;
            m_timeRange = view.TimeRange;
            m_timer = m_timeRange.GetRandomValueInBounds();

            m_damageOnTouch = m_view.GetComponentOrAssert<DamageOnTouch>();
            m_damageOnTouch.OnStartTouch += OnStartTouch;

            m_analyticsService = GlobalDirector.Service<AnalyticsService>();
        }

        // Event handlers

        private void OnStartTouch()
        {
            m_analyticsService.LogParameter("deathType", "spikeObstacle");
        }

        // Entity overrides

        public override void EntityUpdate()
        {
            base.EntityUpdate();

            m_timer -= UnityEngine.Time.deltaTime;

            // When the timer drops below zero, a sparkle plays and a fresh random span is drawn.
            // The overshoot is discarded, so a timer at -0.01 restarts at the new value.
            if (m_timer < 0.0f)
            {
                m_view.PlayRandomSparkle();
                m_timer = m_timeRange.GetRandomValueInBounds();
            }
        }

        // Entity interface implementation

        public override void OnEntityDispose()
        {
            // Unhooks from DamageOnTouch before base disposal destroys the view's game object.
            if (m_damageOnTouch != null)
            {
                m_damageOnTouch.OnStartTouch -= OnStartTouch;
                m_damageOnTouch = null;
            }

            base.OnEntityDispose();
        }
    }
}
