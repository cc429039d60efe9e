/*
 * Animates the seeker bug's sprite and effects in two states. Update advances a frame index every
 * m_frameTime seconds, and UpdateSprite wraps that index into either the active or the inactive
 * sprite list. SetActive switches lists, restarts at frame 0, and turns the trail, burst and glow
 * on or off to match.
 */
using System.Collections.Generic;
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class SeekerView : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer m_spriteRenderer;
        
        [SerializeField]
        private ParticleSystem m_trailParticles;
        
        [SerializeField]
        private ParticleSystem m_burstParticles;

        [SerializeField]
        private GameObject m_glowObject;

        public SpriteRenderer SpriteRenderer { get { return m_spriteRenderer; }}

        private bool m_active;
        
        [SerializeField, Range(0.01f, 2.0f)]
        private float m_frameTime = 1.0f;
        
        private float m_frameStamp;
        private int m_frameIndex;

        [SerializeField]
        private List<Sprite> m_activeSprites = new List<Sprite>();
        
        [SerializeField]
        private List<Sprite> m_inactiveSprites = new List<Sprite>();

        private void Awake()
        {
        }

        private void Update()
        {
            // For example, with m_frameTime 0.25 and four sprites, the frame changes four times a
            // second and the cycle repeats every second.
            if (m_frameStamp < Time.time)
            {
                m_frameStamp = Time.time + m_frameTime;
                ++m_frameIndex;

                UpdateSprite();
            }
        }

        public void Initialise()
        {
            // Delays the first frame change by one frame time, and SetActive(false) shows the
            // first inactive sprite.
            m_frameStamp = Time.time + m_frameTime;

            SetActive(false);
        }

        public void SetActive(bool active)
        {
            m_active = active;
            m_frameIndex = 0;

            UpdateSprite();

            m_trailParticles.gameObject.SetActive(m_active);
            m_burstParticles.gameObject.SetActive(m_active);
            m_glowObject.SetActive(m_active);
        }

        private void UpdateSprite()
        {
            if (m_active)
            {
                // The modulo wraps the index into the current list, so each list needs at least
                // one sprite.
                m_frameIndex = m_frameIndex % m_activeSprites.Count;
                m_spriteRenderer.sprite = m_activeSprites[m_frameIndex];
            }
            else
            {
                m_frameIndex = m_frameIndex % m_inactiveSprites.Count;
                m_spriteRenderer.sprite = m_inactiveSprites[m_frameIndex];
            }
        }
    }
}
