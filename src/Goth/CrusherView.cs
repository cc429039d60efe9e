/*
 * Builds the crusher's tiled look and its collider from the import width and height, then moves it
 * to a target with one linear DOTween. On arrival it plays the impact particles under the bottom
 * row and raises OnMovingCompleted. Initialise has to run first: it sizes the collider, lays out
 * the grid through SetupVisuals and caches the transform that Reset uses. SetupVisuals centres a
 * width by height grid of tiles on the object and picks each tile's sprite from its row and
 * column.
 */
using UnityEngine;
using CoreFramework;
using DG.Tweening;

namespace Goth
{
    /// <summary>
    /// Controls the visuals for the crusher obstacle.
    /// </summary>
    public sealed class CrusherView : ObstacleView
    {
        /// <summary>
        /// Taken off the collider height while the offset moves the centre down by half of it, so
        /// the bottom edge stays at -height/2 and only the top edge is lowered. Example: height 3
        /// gives size y 2.84375 and offset -0.078125, spanning -1.5 to 1.34375.
        /// </summary>
        private const float k_tileColliderOffset = 0.15625f;
        /// <summary>
        /// Extra y shift given only to the bottom row of tiles, and also used to place the impact
        /// particles.
        /// </summary>
        private const float k_tileBottomOffset = -0.18359375f;

        [SerializeField]
        private BoxCollider2D m_collider = null;
        /// <summary>
        /// Created once per grid cell. It needs a SpriteRenderer, because GetComponentOrAssert
        /// fetches one from each copy.
        /// </summary>
        [SerializeField]
        private GameObject m_prefabTileGeneric = null;

        [SerializeField, Header("Sprites")]
        private Sprite m_spriteBottomCorner = null;
        [SerializeField]
        private Sprite m_spriteBottomMid = null;
        [SerializeField]
        private Sprite m_spriteTopCorner = null;
        [SerializeField]
        private Sprite m_spriteTopMid = null;
        /// <summary>
        /// Rows between the top and the bottom pick a random entry from here for inner columns and
        /// from m_spriteSide for the edge columns.
        /// </summary>
        [SerializeField]
        private System.Collections.Generic.List<Sprite> m_spriteCenter = new System.Collections.Generic.List<Sprite>();
        [SerializeField]
        private System.Collections.Generic.List<Sprite> m_spriteSide = new System.Collections.Generic.List<Sprite>();

        [SerializeField, Header("Particles")]
        private GameObject m_prefabParticleImpact = null;

        /// <summary>
        /// Example: y is -0.5 + -0.18359375 = -0.68359375 below the centre of the bottom tile.
        /// </summary>
        private readonly Vector3 k_particleOffset = new Vector3(0, -0.5f + k_tileBottomOffset, 0);

        /// <summary>
        /// Filled by SetupVisuals with one system per bottom tile, and played together when a move
        /// completes.
        /// </summary>
        private System.Collections.Generic.List<ParticleSystem> m_particles = new System.Collections.Generic.List<ParticleSystem>();

        private Transform m_transform = null;
        private Sequence m_sequence = null;

        /// <summary>
        /// Raised after the impact particles start.
        /// </summary>
        public event System.Action OnMovingCompleted;

        public BoxCollider2D Collider
        {
            get { return m_collider; }
        }

        /// <summary>
        /// Width and height come straight from the import data, with no minimum check. A width or
        /// height of 0 leaves the grid empty.
        /// </summary>
        public override void Initialise(ObstacleController obstacleController, ObstacleImportData importData)
        {
            base.Initialise(obstacleController, importData);
            m_transform = transform;

            float height = importData.m_height - k_tileColliderOffset;
            m_collider.size = new Vector2(importData.m_width, height);
            m_collider.offset = new Vector2(0, -k_tileColliderOffset * 0.5f);

            SetupVisuals(importData.m_width, importData.m_height);
        }

        private void Awake()
        {
        }

        private void OnDestroy()
        {
            m_sequence.Stop(false);
        }

        /// <summary>
        /// Builds a new linear sequence to a world-space target. Arrival plays the impacts and then
        /// notifies listeners.
        /// </summary>
        public void StartMoving(Vector3 targetPosition, float moveDuration)
        {
            m_sequence = DOTween.Sequence();
            m_sequence.Append(transform.DOMove(targetPosition, moveDuration).SetEase(Ease.Linear));
            m_sequence.OnComplete(() =>
            {
                foreach (var particle in m_particles)
                    particle.Play();

                OnMovingCompleted.SafeInvoke();
            });
        }

        /// <summary>
        /// Stops the move and returns the crusher to its parent's origin. It relies on m_transform
        /// cached in Initialise.
        /// </summary>
        public void Reset()
        {
            m_sequence.Stop(false);
            m_transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Example: width 3 and height 2 give a start offset of (-1, -0.5). The tiles go at x -1, 0
        /// and 1. The bottom row sits at y -0.5 - 0.18359375 and the top row at y 0.5.
        /// </summary>
        private void SetupVisuals(int width, int height)
        {
            Vector3 startOffset = Vector3.zero;
            startOffset.x = -(width - 1) / 2.0f;
            startOffset.y = -(height - 1) / 2.0f;

            GameObject obj = null;
            float tileY = 0;

            for (int h = 0; h < height; h++)
            {
                for (int w = 0; w < width; w++)
                {
                    tileY = h;

                    if (h == 0)
                        tileY += k_tileBottomOffset;

                    obj = Instantiate(m_prefabTileGeneric, m_transform);
                    obj.transform.localPosition = new Vector3(w, tileY, 0) + startOffset;

                    // Setup sprite for current tile.
                    SpriteRenderer spriteRenderer = obj.GetComponentOrAssert<SpriteRenderer>();
                    // The right column is mirrored by flipping scale x, so the same corner and
                    // side sprites face outward on both sides. With width 1, the single column
                    // counts as both edges and is flipped.
                    if (w == width - 1)
                    {
                        Vector3 localScale = obj.transform.localScale;
                        localScale.x = -localScale.x;
                        obj.transform.localScale = localScale;
                    }

                    // Top
                    if (h == height - 1)
                    {
                        // The top row is checked before the bottom row, so with height 1 the only
                        // row gets top sprites and no impact particles.
                        if (w == 0 || w == width - 1)
                            spriteRenderer.sprite = m_spriteTopCorner;
                        else
                            spriteRenderer.sprite = m_spriteTopMid;
                    }
                    // Bottom
                    else if (h == 0)
                    {
                        if (w == 0 || w == width - 1)
                            spriteRenderer.sprite = m_spriteBottomCorner;
                        else
                            spriteRenderer.sprite = m_spriteBottomMid;

                        // Each particle is a child of its tile, so it takes the tile's position
                        // and any mirroring.
                        GameObject particleSystem = Instantiate(m_prefabParticleImpact, obj.transform);
                        particleSystem.transform.localPosition = k_particleOffset;
                        m_particles.Add(particleSystem.GetComponentOrAssert<ParticleSystem>());
                    }
                    else
                    {
                        if (w == 0 || w == width - 1)
                            spriteRenderer.sprite = m_spriteSide.GetRandom();
                        else
                            spriteRenderer.sprite = m_spriteCenter.GetRandom();
                    }
                }
            }
        }
    }
}
