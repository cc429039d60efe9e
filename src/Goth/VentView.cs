/*
 * A base vent view. Initialise turns the vent to face its import direction. SetActive swaps the
 * open and closed objects, starts or stops the active particles, and always stops the idle
 * particles. SetCharging starts or stops the idle particles on their own. Subclasses extend
 * SetActive to switch their own colliders or damage.
 */
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Base vent obstacle
    /// </summary>
    public abstract class VentView : ObstacleView
    {
        [SerializeField]
        private GameObject m_objectVentOpen = null;
        [SerializeField]
        private GameObject m_objectVentClosed = null;
        [SerializeField]
        private ParticleSystem m_particleIdle = null;
        [SerializeField]
        private ParticleSystem m_particleActive = null;

        #region MonoBehaviour

        protected virtual void Awake()
        {
        }

        #endregion

        #region Interface

        public override void Initialise(ObstacleController obstacleController, ObstacleImportData importData)
        {
            base.Initialise(obstacleController, importData);

            // The direction's enum value times 90 gives the z rotation. For example, a value of 2
            // gives 180 degrees.
            transform.localRotation = Quaternion.Euler(0, 0, (int)importData.m_direction * 90);
        }

        public virtual void SetActive(bool state)
        {
            m_objectVentOpen.SetActive(state);
            m_objectVentClosed.SetActive(!state);

            // Idle particles stop on both open and close, so any charging effect ends whenever the
            // vent state is set.
            m_particleIdle.Stop();

            // Start / stop active particles.
            if (state == true)
                m_particleActive.Play();
            else
                m_particleActive.Stop();
        }

        public virtual void SetCharging(bool state)
        {
            // Start / stop idle particles.
            if (state == true)
                m_particleIdle.Play();
            else
                m_particleIdle.Stop();
        }

        #endregion
    }
}
