/*
 * Runs the room decoration catalog. Initialise binds the canvas to the scene camera, builds every
 * entry once through GenerateCatalog, and subscribes to the device back button; OnDestroy removes
 * that subscription. Refresh then filters the entries to the chosen slot's decor type and hides
 * the slot's current decor. Closing, by the UI button or by the device back button while the
 * catalog is active, logs analytics, plays a sound and asks the scene controller to leave
 * renovation. The tutorial methods darken or undarken entries of the type the last Refresh chose.
 */
using CoreFramework;
using CoreFramework.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    /// <summary>
    /// Monobehaviour for the room decoration catalog
    /// </summary>
    public sealed class RoomDecorCatalogView : MonoBehaviour
    {
        /// <summary>
        /// Distance from the scene camera at which the canvas is drawn.
        /// </summary>
        private const float k_canvasPlaneDistance = 10f;
        private const string k_prefabPathDecorElement = "Prefabs/UI/Hotel/DecorUIElement";

        [SerializeField] private Canvas m_canvas;
        [SerializeField] private Transform m_decorContainer;
        [SerializeField] private ScrollRect m_scrollRect;

        private GothAudioService m_audioService;
        private HotelSceneController m_sceneController;
        private HotelDataService m_dataService;
        private ProgressionService m_progressionService;
        private LocalisationService m_localisationService;
        private AnalyticsService m_analyticsService;

        /// <summary>
        /// Filled once by GenerateCatalog with every non-starting decor; Refresh only shows or
        /// hides these entries.
        /// </summary>
        private List<DecorUIElementView> m_decorElements;
        /// <summary>
        /// Set by Refresh and read by TutorialHighlightDecor, so a Refresh must come first.
        /// </summary>
        private DecorData.DecorType m_activeDecorType;

        private void Awake()
        {
        }

        /// <summary>
        /// Removes the handler Initialise added.
        /// </summary>
        private void OnDestroy()
        {
            GlobalDirector.Service<BackButtonService>().OnBackButtonPressed -= OnBackButtonPressed;
        }

        public void Initialise(LocalDirector localDirector, HotelSceneController sceneController)
        {
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();
            m_sceneController = sceneController;
            m_dataService = GlobalDirector.Service<HotelDataService>();

            m_canvas.worldCamera = m_sceneController.Camera;
            m_canvas.planeDistance = k_canvasPlaneDistance;
            m_canvas.sortingLayerName = SortingLayerName.UI.ToString();

            m_progressionService = GlobalDirector.Service<ProgressionService>();
            m_localisationService = GlobalDirector.Service<LocalisationService>();

            // GenerateCatalog uses the data, localisation and progression services, so they must
            // be assigned before this call.
            GenerateCatalog();

            GlobalDirector.Service<BackButtonService>().OnBackButtonPressed += OnBackButtonPressed;
        }

        /// <summary>
        /// Left and right slots both use Side decor, the middle slot uses Middle. Any other target
        /// leaves m_activeDecorType and every entry's visibility unchanged. Example: DecorLeft with
        /// currentDecorIndex 7 shows all Side entries except id 7 and hides all Middle ones.
        /// </summary>
        public void Refresh(HotelSceneController.RenovationTarget renovationTarget, int currentDecorIndex)
        {
            // Filter by decoration type
            switch (renovationTarget)
            {
                case HotelSceneController.RenovationTarget.DecorLeft:
                case HotelSceneController.RenovationTarget.DecorRight:
                    m_activeDecorType = DecorData.DecorType.Side;
                    break;

                case HotelSceneController.RenovationTarget.DecorMiddle:
                    m_activeDecorType = DecorData.DecorType.Middle;
                    break;
            }

            // Refresh items
            foreach (DecorUIElementView uiElement in m_decorElements)
            {
                switch (renovationTarget)
                {
                    case HotelSceneController.RenovationTarget.DecorLeft:
                    case HotelSceneController.RenovationTarget.DecorRight:
                        uiElement.gameObject.SetActive(uiElement.DecorData.m_decorType == DecorData.DecorType.Side);
                        break;

                    case HotelSceneController.RenovationTarget.DecorMiddle:
                        uiElement.gameObject.SetActive(uiElement.DecorData.m_decorType == DecorData.DecorType.Middle);
                        break;
                }

                // Entries hidden by the filter are skipped, so only visible ones are refreshed for
                // the target.
                if (uiElement.gameObject.activeSelf)
                {
                    // Hide the 'current' decor
                    if (uiElement.DecorData.m_id == currentDecorIndex)
                    {
                        uiElement.gameObject.SetActive(false);
                    }
                    else
                    {
                        uiElement.Refresh(renovationTarget);
                    }
                }
            }

            // Reset the scroll rect
            m_scrollRect.horizontalNormalizedPosition = 0f;
        }

        /// <summary>
        /// Logs "uiInteraction" with UILocation "decorationCatalogue_close", plays the negative
        /// select sound, then exits renovation.
        /// </summary>
        public void TriggerBackButton()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", "hotelRenovation");
            m_analyticsService.LogParameter("missionType", "regular");

            m_analyticsService.LogParameter("UIAction", "click");
            string UIname = "close";
            m_analyticsService.LogParameter("UIName", UIname);
            string location = string.Format("{0}_{1}", "decorationCatalogue", UIname);
            m_analyticsService.LogParameter("UILocation", location);
            m_analyticsService.LogParameter("UIType", "closeButton");

            m_analyticsService.LogEvent("uiInteraction");

            m_audioService.Play2DSound("ButtonSelect_Negative", 0);
            m_sceneController.TriggerExitRenovation();
        }

        // Tutorial functions
        public void TutorialHighlightDecor(int targetDecorIndex)
        {
            foreach (DecorUIElementView uiElement in m_decorElements)
            {
                // Only change UI elements of the correct type.
                if (uiElement.DecorData.m_decorType != m_activeDecorType)
                {
                    continue;
                }

                if (uiElement.DecorData.m_id == targetDecorIndex)
                {
                    uiElement.SetTutorialDarkenState(false);
                }
                else
                {
                    uiElement.SetTutorialDarkenState(true);
                }
            }
        }

        public void TutorialClearHighlighting()
        {
            // Clears darkening on every entry, whatever its type.
            foreach (DecorUIElementView uiElement in m_decorElements)
            {
                uiElement.SetTutorialDarkenState(false);
            }
        }

        // Private functions
        private void GenerateCatalog()
        {
            // Create the children elements
            List<DecorData> listDecorData = m_dataService.DecorDataTable.GetAllData();

            m_decorElements = new List<DecorUIElementView>(listDecorData.Count);

            GameObject uiElement = null;
            DecorUIElementView decorElement = null;

            for (int decorIndex = 0, count = listDecorData.Count; decorIndex < count; ++decorIndex)
            {
                // Skip 'starting' decoration
                if (DecorData.IsStartingDecorIndex(decorIndex))
                {
                    continue;
                }

                uiElement = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathDecorElement);
                decorElement = uiElement.GetComponentOrAssert<DecorUIElementView>();

                // Names come from the "Decor" localisation table, keyed by prefab name.
                string localisedDecorName = m_localisationService.GetLocalisedText("Decor", listDecorData[decorIndex].m_prefabName);
                decorElement.Initialise(m_sceneController, m_progressionService, listDecorData[decorIndex], localisedDecorName);

                m_decorElements.Add(decorElement);
            }

            // Sort the elements by rating required
            List<DecorUIElementView> sortedDecorElements = new List<DecorUIElementView>(m_decorElements);
            DecorUIElementView cheapestElement = null;

            while (sortedDecorElements.Count > 0)
            {
                // Get the cheapest element
                cheapestElement = sortedDecorElements.GetFirst();

                // Compare to each element in the list
                for (int elementIndex = 1, listCount = sortedDecorElements.Count; elementIndex < listCount; ++elementIndex)
                {
                    if (sortedDecorElements[elementIndex].DecorData.m_starsRequired < cheapestElement.DecorData.m_starsRequired)
                    {
                        cheapestElement = sortedDecorElements[elementIndex];
                    }

                    // If the star amount is the same then compare by grind cost
                    if (sortedDecorElements[elementIndex].DecorData.m_starsRequired == cheapestElement.DecorData.m_starsRequired)
                    {
                        if (sortedDecorElements[elementIndex].DecorData.m_grindCost < cheapestElement.DecorData.m_grindCost)
                        {
                            cheapestElement = sortedDecorElements[elementIndex];
                        }
                    }
                }

                // Move the rectTransform to the end of the child list
                cheapestElement.transform.SetParent(m_decorContainer, false);
                sortedDecorElements.Remove(cheapestElement);
            }
        }

        /// <summary>
        /// The device back button only closes the catalog while its own object is active.
        /// </summary>
        private void OnBackButtonPressed()
        {
            if (gameObject.activeSelf)
            {
                TriggerBackButton();
            }
        }
    }
}
