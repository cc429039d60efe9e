/*
 * A platform view that gives each segment a themed Mid, Left or Right sprite and attaches a magic
 * particle child under it. The particles are collected so that ShowParticles can switch all of
 * them at once. Recreate makes sure the list exists and is empty before the base rebuild.
 * ShowParticles reads the list without a null check, so Recreate has to have run first.
 */
using System.Collections.Generic;
using UnityEngine;
using CoreFramework;

namespace Goth
{
    public sealed class FadingPlatformView : PlatformView
    {
        /// <summary>
        /// Each particle sits this far below its segment's centre.
        /// </summary>
        private const float k_particlesOffsetY = -0.2f;

        private List<ParticleSystem> m_activeParticles = null;

        /// <summary>
        /// Activates/ deactivates all particle systems.
        /// </summary>
        public void ShowParticles(bool state)
        {
            foreach (var particle in m_activeParticles)
            {
                particle.gameObject.SetActive(state);
            }
        }

        #region MonoBehaviour

        /// <summary>
        /// The list is created lazily and then cleared, so particles from a previous build are no
        /// longer tracked before the base rebuilds the tiles.
        /// </summary>
        public override void Recreate()
        {
            if (m_activeParticles == null)
        {
                m_activeParticles = new List<ParticleSystem>();
            }

            m_activeParticles.Clear();

            base.Recreate();
        }

        #endregion

        /// <summary>
        /// Segments are centred on the view. Example: size 3 places index 0 at x -1, index 1 at 0
        /// and index 2 at 1.
        /// </summary>
        protected override GameObject CreateTile(int index, int size)
        {
            Sprite sprite = GetSprite(m_theme, m_reactiveType, "Mid");

            float x = ((size - 1) * -0.5f) + index;

            // A single segment gets a cap only for LeftCapped or RightCapped. FullyCapped with
            // size 1 keeps the Mid sprite.
            if (size == 1)
            {
                if (m_type == Type.LeftCapped)
                    sprite = GetSprite(m_theme, m_reactiveType, "Left");
                else if (m_type == Type.RightCapped)
                    sprite = GetSprite(m_theme, m_reactiveType, "Right");
            }
            else if (index == 0)
            {
                if (m_type == Type.FullyCapped || m_type == Type.LeftCapped)
                    sprite = GetSprite(m_theme, m_reactiveType, "Left");
            }
            else if (index == size - 1)
            {
                if (m_type == Type.FullyCapped || m_type == Type.RightCapped)
                    sprite = GetSprite(m_theme, m_reactiveType, "Right");
            }

            var obj = ResourceUtils.LoadAndInstantiateGameObject(k_platformSegmentPrefabPath, m_viewContainer);
            obj.transform.localPosition = new Vector3(x, 0, 0);

            // Add particle
            var particleObj = ResourceUtils.LoadAndInstantiateGameObject("Prefabs/VFX/FX_DisappearingPlatform_Magic", obj.transform);
            particleObj.transform.localPosition = new Vector3(0, k_particlesOffsetY, 0);

            ParticleSystem particles = particleObj.GetComponent<ParticleSystem>();
            // Recorded so that ShowParticles can toggle it later.
            m_activeParticles.Add(particles);

            // Setup sprite
            SpriteRenderer spriteRenderer = obj.GetComponent<SpriteRenderer>();
            spriteRenderer.sprite = sprite;

            return obj;
        }
    }
}
