/*
 * Loads sprite atlases from Resources by path, keeps each atlas's texture and its sprites keyed by
 * sprite name, and hands sprites out by atlas path and sprite name. Load must succeed before
 * GetSprite can return a real sprite; a lookup that misses the atlas or the name gets the shared
 * fallback sprite instead. Unload releases the sprite and texture assets and forgets the atlas, so
 * the same path can be loaded again. The fallback sprite is built once, in the constructor, from a
 * small solid-colour texture.
 */
using System.Collections.Generic;

using UnityEngine;

namespace CoreFramework 
{
    public sealed class AtlasService : Service
    {
        /// <summary>
        /// Per-atlas record: the texture loaded from the atlas path and the sprites found at that
        /// same path, keyed by sprite name.
        /// </summary>
        private struct AtlasResource
        {
            public Dictionary<string, Sprite> m_sprites;
            public Texture2D m_atlasTexture;
        }

        private const string k_defaultSpriteName = "FallbackSprite";
        private const int k_defaultTextureDimensions = 8;
        private readonly Color k_defaultTextureColor = new Color(1,0,1);

        /// <summary>
        /// Keyed by the exact path string given to Load, which Unload and GetSprite must match.
        /// </summary>
        private Dictionary<string, AtlasResource> m_atlases = new Dictionary<string, AtlasResource>();
        private Sprite m_fallbackSprite;

        public AtlasService() 
        {
            CreateFallbackSprite();
        }

        public void Load(string atlasPath)
        {
            // Loading a path twice only logs a warning; the existing entry is kept unchanged.
            if (m_atlases.ContainsKey(atlasPath))
            {
                Debug.LogWarning(string.Format("Trying to load atlas '{0}' that is already loaded", atlasPath));
                return;
            }

            Texture2D newTexture = Resources.Load<Texture2D>(atlasPath);
            if (newTexture == null)
            {
                Debug.LogError(string.Format("Failed to load atlas at '{0}'",atlasPath));
                return;
            }

            // Each of the three early returns leaves nothing stored, so later GetSprite calls for
            // this path get the fallback sprite.
            Sprite[] sprites = Resources.LoadAll<Sprite>(atlasPath);
            if (sprites.Length == 0)
            {
                Debug.LogError(string.Format("Loaded atlas texture but failed to load any sprites from '{0}'", atlasPath));
                return;
            }

            AtlasResource newAtlasResource;
            newAtlasResource = new AtlasResource();
            newAtlasResource.m_atlasTexture = newTexture;
            newAtlasResource.m_sprites = new Dictionary<string, Sprite>();
            
            foreach(Sprite sprite in sprites)
            {
                // With duplicate names the first sprite wins; later ones are logged and skipped.
                if (newAtlasResource.m_sprites.ContainsKey(sprite.name) == true)
                {
                    Debug.LogError(string.Format("Trying to add duplicate sprite '{0}' to AtlasResource '{1}'", sprite.name, atlasPath));
                    continue;
                }
                newAtlasResource.m_sprites[sprite.name] = sprite;
            }

            // The entry is stored only after all sprites are collected, so a partly built atlas is
            // never visible to GetSprite.
            m_atlases[atlasPath] = newAtlasResource;
        }

        public void Unload(string atlasPath)
        {
            if (m_atlases.ContainsKey(atlasPath) == false)
            {
                Debug.LogError(string.Format("Trying to unload atlas '{0}' which is not loaded", atlasPath));
                return;
            }

            foreach(Sprite sprite in m_atlases[atlasPath].m_sprites.Values)
            {
                Debug.Log(string.Format("Unloading {0}", sprite.name));
                Resources.UnloadAsset(sprite);
            }

            Resources.UnloadAsset(m_atlases[atlasPath].m_atlasTexture);
            m_atlases.Remove(atlasPath);
        }

        public Sprite GetSprite(string atlasPath, string spriteName)
        {
            // Starting from the fallback lets both miss branches return it directly.
            Sprite returnSprite = m_fallbackSprite;
            if (m_atlases.ContainsKey(atlasPath) == false)
            {
                Debug.LogError(string.Format("Atlas '{0}' is not loaded to get a sprite from", atlasPath));
                return returnSprite;
            }

            if (m_atlases[atlasPath].m_sprites.ContainsKey(spriteName) == false)
            {
                Debug.LogError(string.Format("Atlas '{0}' does not contain a sprite named '{1}'",atlasPath, spriteName));
                return returnSprite;
            }
            returnSprite = m_atlases[atlasPath].m_sprites[spriteName];
            return returnSprite;
        }

        public Sprite GetFallbackSprite()
        {
            return m_fallbackSprite;
        }

        private void CreateFallbackSprite()
        {
            // An 8x8 RGB24 texture without mipmaps gets every pixel set to k_defaultTextureColor;
            // Apply uploads the pixels before the sprite is cut from the whole texture with a
            // centred pivot.
            Texture2D defaultTexture = new Texture2D(k_defaultTextureDimensions, k_defaultTextureDimensions, TextureFormat.RGB24, false);

            for(int x = 0; x < k_defaultTextureDimensions; x++)
            {
                for(int y = 0; y < k_defaultTextureDimensions; y++)
                {
                    defaultTexture.SetPixel(x, y, k_defaultTextureColor);
                }
            }
            defaultTexture.Apply();
            m_fallbackSprite = Sprite.Create(defaultTexture, new Rect(0,0,defaultTexture.width,defaultTexture.height), new Vector2(0.5f, 0.5f));
            m_fallbackSprite.name = k_defaultSpriteName;
        }
    }

}
