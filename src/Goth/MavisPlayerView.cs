/*
 * Holds Mavis's bat particle effect, hidden on Awake and shown and played when TriggerBatVfx is
 * called.
 */
using UnityEngine;

namespace Goth
{
    public sealed class MavisPlayerView : LevelPlayerView
    {
        [SerializeField]
        private ParticleSystem m_batVfx = default;

        protected override void Awake()
        {
            base.Awake();
            m_batVfx.gameObject.SetActive(false);
        }
        public void TriggerBatVfx()
        {
            m_batVfx.gameObject.SetActive(true);
            m_batVfx.Play();
        }
    }
}
