using System.Collections.Generic;
using UnityEngine;
using CoreFramework;

namespace Goth
{
    /// <summary>
    /// Controls the visuals for the spikes obstacle.
    /// A random top sprite is chosen and the spikes are rotated to face their direction.
    /// </summary>
    public class SpikesView : ObstacleView
    {
        [SerializeField]
        private List<ParticleSystem> m_sparkleFX = null;
        [SerializeField]
        private List<GameObject> m_topSprites = new List<GameObject>();
        /// <summary>
        /// Read by whatever schedules PlayRandomSparkle; this view does not time sparkles itself.
        /// </summary>
        [SerializeField]
        private RangeFloat m_timeRange = new RangeFloat(5.0f, 15.0f);

        /// <summary>
        /// Range of time between sparkles effect.
        /// </summary>
        public RangeFloat TimeRange => m_timeRange;

        #region MonoBehaviour

        private void Awake()
        {
        }

        #endregion

        #region Interface

        public override void Initialise(ObstacleController obstacleController, ObstacleImportData importData)
        {
            base.Initialise(obstacleController, importData);

            // Set a random top sprite
            foreach (var topSprite in m_topSprites)
            {
                topSprite.SetActive(false);
            }

            // Exactly one top sprite stays shown; the list must not be empty.
            m_topSprites.GetRandom().SetActive(true);

            // Stop all sparkle FX
            foreach (var sparkleFX in m_sparkleFX)
            {
                sparkleFX.Stop();
            }

            // Rotate spikes to make them face a direction
            float rotationAngle = 0;

            // Angles are counter-clockwise about z from the upward default; any other direction
            // leaves 0.
            switch (importData.m_direction)
            {
                case Direction.Left:
                    rotationAngle = 90.0f;
                    break;

                case Direction.Right:
                    rotationAngle = 270.0f;
                    break;

                case Direction.Up:
                    rotationAngle = 0.0f;
                    break;

                case Direction.Down:
                    rotationAngle = 180.0f;
                    break;
            }

            // Rotates relative to the current rotation, so repeated Initialise calls add up.
            transform.RotateAround(transform.position, Vector3.forward, rotationAngle);
        }

        /// <summary>
        /// Fails on an empty sparkle list.
        /// </summary>
        public void PlayRandomSparkle()
        {
            ParticleSystem sparkleFX = m_sparkleFX.GetRandom();
            sparkleFX.Play();
        }

        #endregion
    }
}
