/*
 * Sizes two light-tint sprites to frame the camera view, one along the top and one along the
 * bottom, and saves and restores their colours around checkpoints. Initialise must run first: it
 * scales and places both sprites from the camera's size, subscribes to checkpoint and revive
 * notifications, and initialises the ScalingComponents under this object. Reaching a checkpoint
 * snapshots the current colours, and a revive writes that snapshot back, undoing colour changes
 * made since the checkpoint.
 */
using System.Collections.Generic;
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class LightMoodComponent : MonoBehaviour
    {
        #region Public methods

        public void Initialise(Camera camera)
        {
            float orthographicSize = camera.orthographicSize;
            float cameraSize = orthographicSize * 2f;
            float screenWidth = camera.aspect * cameraSize;
            // Scale ratios multiply the current local scale rather than replacing it, and both
            // sprites are sized from the top sprite's bounds.
            Vector2 spriteSize = m_topLightRenderer.sprite.bounds.size;
            Vector2 newScale = m_topLightRenderer.transform.localScale;
            // Example: orthographic size 5 and aspect 2 give a 20 by 10 view. A 4 by 2 sprite at
            // scale 1 gets (5, 5), and a relative height of 0.5 turns y into 2.5, covering the
            // full width and the top half.
            newScale.x *= screenWidth / spriteSize.x;
            newScale.y *= cameraSize / spriteSize.y;
            m_topLightRenderer.transform.localScale = new Vector2(newScale.x, newScale.y * m_topLightRelHeight);
            // Places the strip so its top edge meets the view's top edge: 5 minus 2.5 gives 2.5 in
            // the example. The bottom strip mirrors this below the parent's origin.
            float position = cameraSize * 0.5f - cameraSize * m_topLightRelHeight * 0.5f;
            m_topLightRenderer.transform.localPosition = new Vector3(0, position, 0);

            m_bottomLightRenderer.transform.localScale = new Vector2(newScale.x, newScale.y * m_bottomLightRelHeight);
            position = cameraSize * -0.5f + cameraSize * m_bottomLightRelHeight * 0.5f;
            m_bottomLightRenderer.transform.localPosition = new Vector3(0, position, 0);

            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_notificationService.AddObserver(GothNotifications.k_checkpointReached, OnCheckpointReached);
            m_notificationService.AddObserver(GothNotifications.k_playerRevived, OnPlayerRevived);

            // GetComponentsInChildren skips inactive objects by default, so only active
            // ScalingComponents are initialised.
            ScalingComponent[] scalingComps = GetComponentsInChildren<ScalingComponent>();
            foreach (var scaler in scalingComps)
            {
                scaler.Initialise();
            }

            m_initialised = true;
        }

        public bool IsInitialised()
        {
            // True only after Initialise has run and while both renderers still exist.
            return m_initialised && m_topLightRenderer != null && m_bottomLightRenderer != null;
        }

        public Color GetCurrentColour(LightType lightType)
        {
            // Light types other than Top and Bottom yield Color.clear.
            Color result = Color.clear;
            switch (lightType)
            {
                case LightType.Top:
                    result = m_topLightRenderer.color;
                    break;

                case LightType.Bottom:
                    result = m_bottomLightRenderer.color;
                    break;

                default:
                    break;
            }

            return result;
        }

        public void SetColour(Color colour, LightType lightType)
        {
            switch (lightType)
            {
                case LightType.Top:
                    m_topLightRenderer.color = colour;
                    break;

                case LightType.Bottom:
                    m_bottomLightRenderer.color = colour;
                    break;

                default:
                    break;
            }
        }

        public void SaveColours()
        {
            // A new dictionary replaces the old snapshot and holds one colour for every LightType
            // value.
            m_colourSaved = new Dictionary<LightType, Color>();
            foreach (LightType type in System.Enum.GetValues(typeof(LightType)))
            {
                Color colour = GetCurrentColour(type);
                m_colourSaved.Add(type, colour);
            }
        }

        #endregion // Public methods

        #region MonoBehaviour overrides

        private void OnDestroy()
        {
            if (m_notificationService != null)
            {
                m_notificationService.RemoveObserver(OnCheckpointReached);
                m_notificationService.RemoveObserver(OnPlayerRevived);
            }
        }

        #endregion // MonoBehaviour overrides

        #region Event handlers

        private void OnCheckpointReached(Notification notification)
        {
            SaveColours();
        }

        private void OnPlayerRevived(Notification notification)
        {
            // Before any checkpoint the snapshot is empty, so a revive changes nothing. Entries
            // for types other than Top and Bottom are ignored by SetColour.
            foreach (var kvp in m_colourSaved)
            {
                SetColour(kvp.Value, kvp.Key);
            }
        }

        #endregion // Event handlers

        #region Editor fields

        /// <summary>
        /// Strip heights as fractions of the view height; 0.5 each fills the top and bottom halves.
        /// </summary>
        [SerializeField] [Range(0.0f, 5.0f)] private float m_topLightRelHeight = 0.5f;
        [SerializeField] [Range(0.0f, 5.0f)] private float m_bottomLightRelHeight = 0.5f;
        [SerializeField] private SpriteRenderer m_topLightRenderer;
        [SerializeField] private SpriteRenderer m_bottomLightRenderer;

        #endregion Editor fields

        #region Fields

        private bool m_initialised = false;
        private NotificationService m_notificationService = null;

        private Dictionary<LightType, Color> m_colourSaved = new Dictionary<LightType, Color>();

        #endregion // Fields

    }
}
