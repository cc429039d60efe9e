/*
 * A vent whose push collider is on exactly while the vent is active, on top of the base vent's
 * open and closed visuals and particles.
 */
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Push inducing vent obstacle
    /// </summary>
    public sealed class PushVentView : VentView
    {
        [SerializeField]
        private Collider2D m_collider = null;

        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();
        }

        #endregion

        public override void SetActive(bool state)
        {
            base.SetActive(state);
            m_collider.enabled = state;
        }
    }
}
