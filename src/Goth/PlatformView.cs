using CoreFramework;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Lays out a platform as a row of one-unit tiles, centred on the object, and sizes the
    /// collider to the same width.
    /// </summary>
    public class PlatformView : MonoBehaviour
    {
        public enum Type
        {
            /// <summary>
            /// Each sprite lookup needs its atlas name, "{theme}_{kind}_{Left|Mid|Right}", to
            /// exist; any missing name throws.
            /// </summary>
            FullyCapped,    //The platforms has both terminations to the sides
            LeftCapped,     //The platform only has its left termination
            RightCapped,    //The platform only has its right termination
            Capless         //The platform has no terminations
        }

        protected const string k_platformSegmentPrefabPath = "Prefabs/Platforms/PlatformSegment";
        protected const string k_platformsTexturePath = "Atlases/Platforms/Platforms";
        protected const string k_viewContainerName = "ViewContainer";
        protected const float k_endSegmentOffset = 0.02f;
        /// <summary>
        /// The sprites sit a little above the collider's origin so their tops line up with the
        /// walkable surface.
        /// </summary>
        protected const float k_viewContainerOffsetY = 0.145f;

        [SerializeField]
        protected Transform m_viewContainer = null; //All the visual sprites of a platform are encapsulated here

        /// <summary>
        /// Static and filled once from the atlas, then shared by every platform. Two sprites with
        /// the same name would throw in Add.
        /// </summary>
        protected static Dictionary<string, Sprite> m_spriteDict = null;
        protected BoxCollider2D m_collider = null;
        protected int m_size = 3;
        protected PlatformView.Type m_type = Type.FullyCapped;
        protected List<GameObject> m_viewSpriteObjects = new List<GameObject>(); //A list of each piece of the platform, including terminations
        protected string m_theme = string.Empty;
        protected ReactivePlatformType m_reactiveType = ReactivePlatformType.Falling;

        public Transform SpritesContainer { get { return m_viewContainer; } }

        private void Awake()
        {
            m_collider = GetComponent<BoxCollider2D>();

            if(m_viewContainer == null)
            {
                m_viewContainer = new GameObject(k_viewContainerName).transform;
                m_viewContainer.SetParent(transform);
                m_viewContainer.localPosition = new Vector3(0.0f, k_viewContainerOffsetY, 0.0f);
                var spriteSortComponent = m_viewContainer.gameObject.AddComponent<SortingLayerComponent>();
                spriteSortComponent.SetLayerName(SortingLayerName.Platforms);
            }

            if (m_spriteDict == null)
            {
                var sprites = Resources.LoadAll<Sprite>(k_platformsTexturePath);
                m_spriteDict = new Dictionary<string, Sprite>();
                for (int i = 0; i < sprites.Length; i++)
                {
                    m_spriteDict.Add(sprites[i].name, sprites[i]);
                }
            }
        }

        public void Initialise(ReactivePlatformImportData importData, string theme)
        {
            m_size = importData.m_size;
            m_type = importData.m_viewType;
            m_theme = theme;
            m_reactiveType = importData.m_reactiveType;
        }

        //Destroy the whole platform and re-create it all over again 
        public virtual void Recreate()
        {
            foreach (var viewPlatformSprite in m_viewSpriteObjects)
            {
                Destroy(viewPlatformSprite);
            }
            m_viewSpriteObjects.Clear();

            for (int i = 0; i < m_size; i++)
            {
                var tempSprite = CreateTile(i, m_size);
                m_viewSpriteObjects.Add(tempSprite);
            }

            // The collider is one unit per tile and keeps its existing height.
            m_collider.size = new Vector2(m_size, m_collider.size.y);
        }

        protected virtual GameObject CreateTile(int index, int size)
        {
            var sprite = GetSprite(m_theme, m_reactiveType, "Mid");
            // Centres the row. With size 3 the offsets are -1, 0 and 1; with size 4 they are -1.5,
            // -0.5, 0.5 and 1.5.
            float offset = (size - 1) * -0.5f + index;

            // A single tile can only take one cap, so FullyCapped and Capless both fall through to
            // the middle sprite.
            if (size == 1)
            {
                if (m_type == Type.LeftCapped)
                {
                    sprite = GetSprite(m_theme, m_reactiveType, "Left");

                    if (m_reactiveType == ReactivePlatformType.Crumbling) { offset += k_endSegmentOffset; }
                }

                else if (m_type == Type.RightCapped)
                {
                    sprite = GetSprite(m_theme, m_reactiveType, "Right");

                    if (m_reactiveType == ReactivePlatformType.Crumbling) { offset -= k_endSegmentOffset; }
                }
            }
            else if (index == 0) //If it's the first iteration, we're going to create a left-bound termination.
            {
                if (m_type == Type.FullyCapped || m_type == Type.LeftCapped)
                {
                    sprite = GetSprite(m_theme, m_reactiveType, "Left");

                    if (m_reactiveType == ReactivePlatformType.Crumbling) { offset += k_endSegmentOffset; } //Small offset for Crumbling Platform so that to align the last tile properly as the tiles are very tightly packed.
                }
            }
            else if (index == size - 1) //If it's the last iteration, we're going to create a right-bound termination.
            {
                if (m_type == Type.FullyCapped || m_type == Type.RightCapped)
                {
                    sprite = GetSprite(m_theme, m_reactiveType, "Right");

                    if (m_reactiveType == ReactivePlatformType.Crumbling) { offset -= k_endSegmentOffset; } //Small offset for Crumbling Platform so that to align the last tile properly as the tiles are very tightly packed.
                }
            }

            var resultObject = ResourceUtils.LoadAndInstantiateGameObject(k_platformSegmentPrefabPath, m_viewContainer);
            resultObject.transform.localPosition = new Vector3(offset, 0.0f, 0.0f);
            var resultSprite = resultObject.GetComponent<SpriteRenderer>();
            resultSprite.sprite = sprite;

            return resultObject;
        }
        /// <summary>
        /// Fading platforms use one sprite set whatever the theme. Crumbling and all others are
        /// themed.
        /// </summary>
        protected Sprite GetSprite(string theme, ReactivePlatformType reactiveType, string positionString)
        {
            string spriteName = string.Empty;
            
            switch (reactiveType)
            {
                case ReactivePlatformType.Crumbling:
                    spriteName = string.Format("{0}_{1}_{2}", theme, "CrumblingPlatform", positionString);
                    break;
                case ReactivePlatformType.Fading:
                    spriteName = string.Format("{0}_{1}", "Disappearing_Platform", positionString);
                    break;
                default:
                    spriteName = string.Format("{0}_{1}_{2}", theme, "FloatingPlatform", positionString);
                    break;
            }
            Sprite resultSprite = null;
            // The indexer throws KeyNotFoundException if the atlas has no sprite by that name.
            resultSprite = m_spriteDict[spriteName];

            return resultSprite;
        }
    }
}
