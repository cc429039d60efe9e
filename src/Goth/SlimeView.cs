/*
 * Sets up the slime's look. In Awake it gives the back material a V scroll speed through _SpeedV
 * and the top material a U scroll speed through _SpeedU, and caches the top strip's scale. SetSize
 * resizes the back sprite to the full area, keeps the top strip 1 unit tall, and moves the top
 * strip and the particle emitter up to the top edge.
 */
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Controls the visuals for the slime obstacle.
    /// </summary>
    public sealed class SlimeView : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer m_slimeBackRenderer = null;
        [SerializeField]
        private float m_slimeBackVSpeed = 0.0f;

        [SerializeField]
        private SpriteRenderer m_slimeTopRenderer = null;
        [SerializeField]
        private float m_slimeTopUSpeed = 0.0f;

        [SerializeField]
        private ParticleSystem m_slimeParticles = null;

        private Material m_slimeBackMaterial = null;
        private Material m_slimeTopMaterial = null;

        // Shader property IDs
        static private bool s_initialisedProperties = false;

        /// <summary>
        /// Property IDs are resolved once and shared by every SlimeView instance.
        /// </summary>
        static private int s_propertySpeedU = 0;
        static private int s_propertySpeedV = 0;

        private Vector3 m_initialScale = Vector3.zero;

        #region MonoBehaviour

        private void Awake()
        {
            if (s_initialisedProperties == false)
            {
                s_initialisedProperties = true;

                s_propertySpeedU = Shader.PropertyToID("_SpeedU");
                s_propertySpeedV = Shader.PropertyToID("_SpeedV");
            }

            // Reading Renderer.material gives this renderer its own copy of the material, so
            // setting the speed does not change other slimes that share the asset.
            m_slimeBackMaterial = m_slimeBackRenderer.material;
            m_slimeBackMaterial.SetFloat(s_propertySpeedV, m_slimeBackVSpeed);

            m_slimeTopMaterial = m_slimeTopRenderer.material;
            m_slimeTopMaterial.SetFloat(s_propertySpeedU, m_slimeTopUSpeed);

            m_initialScale = m_slimeTopRenderer.transform.localScale;
        }

        #endregion

        public void SetSize(Vector2 size)
        {
            m_slimeBackRenderer.size = size;

            m_slimeTopRenderer.size = new Vector2(size.x, 1); // Height is always 1
            // Example: size y 4 with an initial scale y of 1 puts the top strip at local y (4 - 1)
            // * 0.5 = 1.5.
            m_slimeTopRenderer.transform.localPosition = Vector3.up * (size.y - m_initialScale.y) * 0.5f;

            m_slimeParticles.transform.localPosition = Vector3.up * size.y * 0.5f;
            var shape = m_slimeParticles.shape;
            // The emitter is 80% as wide as the slime. Example: width 5 gives an x scale of 4.
            shape.scale = Vector3.right * size.x * 0.8f;
        }
    }
}
