using CoreFramework;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    /// <summary>
    /// A view that shows options after choosing to Play from ControlsMenu.
    /// </summary>
    public sealed class ZoneSelectUIView : MonoBehaviour
    {
        #region Public Attributes and Variables
        #endregion // Public Attributes and Variables


        #region Private Attributes and Variables
        #region Unity Editor
        [SerializeField] private Canvas m_canvas;
        [SerializeField] private Transform m_containerZones;
        [SerializeField] private GameObject m_objectHighlightParticles;
        #endregion // Unity Editor

        private List<ZoneCardUIView> m_zoneCardUIViews;
        #endregion // Private Attributes and Variables


        #region Events
        public event Action OnQuitClicked;
        #endregion // Events


        #region MonoBehaviour Functions

		private void Awake()
        {
            // The single particle set stays hidden until HighlightZone moves it onto a card.
            m_objectHighlightParticles.SetActive(false);
        }

        #endregion // MonoBehaviour Functions


        #region Public Functions
        /// <summary>
        /// Initialise this UI instance.
        /// </summary>
        /// <param name="localDirector">Encapsulating local director for factory.</param>
        /// <param name="levelSelectController">LevelSelectController that owns us.</param>
        /// <param name="camera">The UI camera.</param>
        public void Initialise(LocalDirector localDirector, LevelSelectController levelSelectController, Camera camera)
        {
            m_canvas.worldCamera = camera;
            // Puts the canvas on the UI sorting layer so it draws on the same layer as other UI.
            m_canvas.sortingLayerName = SortingLayerName.UI.ToString();

            ProgressionService progressionService = GlobalDirector.Service<ProgressionService>();
            LevelSelectFactory factory = localDirector.GetFactory<LevelSelectFactory>();
            // The returned list holds zones 1 to 4 from index 0, matching how HighlightZone reads
            // it.
            m_zoneCardUIViews = factory.CreateZoneButtons(levelSelectController, progressionService, m_containerZones);
        }

        /// <summary>
        /// Called when click top-right Quit(X) button.
        /// </summary>
        public void TriggerQuitClicked()
        {
            // Checked before raising so a click with no subscriber does nothing.
            if (OnQuitClicked != null)
            {
                OnQuitClicked();
            }
        }

        /// <summary>
        /// Activate highlight particles on specific zone.
        /// Highlight particles are just a single set used for highlighting specific zones.
        /// </summary>
        /// <param name="zoneIndex"></param>
        public void HighlightZone(int zoneIndex)
        {
            // The cards are zones 1 to 4 (the development zone 0 has none), so valid values are 0
            // to Count - 1.
            if (zoneIndex >= m_zoneCardUIViews.Count || zoneIndex < 0)
            {
                Debug.LogErrorFormat("Invalid zone index to highlight: {0}", zoneIndex);
            }
            else
            {
                m_objectHighlightParticles.SetActive(true);
                // false keeps the particles' local position, so they sit at the same offset on
                // whichever card they are moved to.
                m_objectHighlightParticles.transform.SetParent(m_zoneCardUIViews[zoneIndex].transform, false);
            }
        }
        #endregion //Public Functions
    }
}
