/*
 * Shows the hotel paint catalogue and passes the player's choice to the hotel scene controller.
 * Initialise stores the services and builds one PaintUIElementView per paint table entry. Refresh
 * hides the starting paints and the room's current paint and resets the cost and accept controls.
 * Clicking a paint records its index and cost, shows the cost and previews its colours through the
 * scene controller. The accept and back buttons log analytics and then ask the controller to buy
 * the paint or leave painting mode.
 */
using System.Collections.Generic;
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    public sealed class RoomPaintCatalogView : MonoBehaviour
    {
        const string k_prefabPathPaintElement = "Prefabs/UI/Hotel/PaintUIElement";

        [SerializeField]
        GameObject m_objectAcceptButton;
        [SerializeField]
        GameObject m_objectBackButton;
        [SerializeField]
        Transform m_paintContainer;
        [SerializeField]
        ScrollRect m_scrollRect;
        [SerializeField]
        GameObject m_costObject;
        [SerializeField]
        GameObject m_choosePaintObject;
        [SerializeField]
        TextMeshProUGUI m_costText;

        AnalyticsService m_analyticsService;
        HotelSceneController m_sceneController;
        HotelDataService m_hotelDataService;
        GothAudioService m_audioService;

        List<PaintUIElementView> m_paintElements;
        /// <summary>
        /// Stays at int.MaxValue until a paint is clicked; the accept button is hidden until then.
        /// </summary>
        int m_selectedPaintID = int.MaxValue;
        int m_selectedPaintCost = int.MaxValue;

        void Awake()
        {
            var cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null)
            {
                m_costText.font = cyrillicFont;
            }
        }

        /// <summary>
        /// Must run before Refresh, because Refresh walks m_paintElements, which GenerateCatalog
        /// builds here.
        /// </summary>
        public void Initialise(LocalDirector localDirector, HotelSceneController sceneController)
        {
            m_sceneController = sceneController;
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            m_hotelDataService = GlobalDirector.Service<HotelDataService>();
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();

            GenerateCatalog();
        }

        public void Refresh(int currentPaintIndex, bool backButtonEnabled = true)
        {
            foreach (var element in m_paintElements)
            {
                // Starting paints are never offered, and neither is the paint the room already
                // has; for example, with currentPaintIndex 3 the element with index 3 is hidden.
                if (!PaintData.IsStartingPaintIndex(element.m_index))
                {
                    element.gameObject.SetActive(element.m_index != currentPaintIndex);
                }
                else
                {
                    element.gameObject.SetActive(false);
                }
            }

            // Scrolls the catalogue back to its left end on every refresh.
            m_scrollRect.horizontalNormalizedPosition = 0;
            // Hides accept and cost and shows the prompt, so a paint must be clicked again before
            // it can be accepted.
            m_objectAcceptButton.SetActive(false);
            m_costObject.SetActive(false);
            m_choosePaintObject.SetActive(true);
            m_objectBackButton.SetActive(backButtonEnabled);
        }

        public void TriggerBackButton()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", "hotelRenovation");
            m_analyticsService.LogParameter("missionType", "regular");

            m_analyticsService.LogParameter("UIAction", "click");
            string l_name = "close";
            m_analyticsService.LogParameter("UIName", l_name);
            string currentMenu = string.Format("{0}_{1}", "decorationPaint", l_name);
            m_analyticsService.LogParameter("UILocation", currentMenu);
            m_analyticsService.LogParameter("UIType", "closeButton");

            m_analyticsService.LogEvent("uiInteraction");
            m_audioService.Play2DSound("ButtonSelect_Negative");

            m_sceneController.TriggerExitPainting();
        }

        public void TriggerAcceptButton()
        {
            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", "hotelRenovation");
            m_analyticsService.LogParameter("missionType", "regular");

            m_analyticsService.LogParameter("UIAction", "click");
            // The paint index is part of the name, so paint 7 logs "paintConfirm7" at the location
            // "decorationPaint_paintConfirm7".
            var l_name = "paintConfirm" + m_selectedPaintID.ToString();
            m_analyticsService.LogParameter("UIName", l_name);
            var l_currentMenu = string.Format("{0}_{1}", "decorationPaint", l_name);
            m_analyticsService.LogParameter("UILocation", l_currentMenu);
            m_analyticsService.LogParameter("UIType", "button");

            m_analyticsService.LogEvent("uiInteraction");
            m_audioService.Play2DSound("ButtonSelect_Positive");

            // Passes the index and cost stored at the last click.
            m_sceneController.TriggerPurchasePaint(m_selectedPaintID, m_selectedPaintCost);
        }

        public void TriggerPaintClicked(int paintIndex)
        {
            // paintIndex is used as the key into the paint table, so it must match an entry there.
            var paintData = m_hotelDataService.PaintDataTable.GetData(paintIndex);
            m_selectedPaintID = paintIndex;
            m_selectedPaintCost = paintData.m_grindCost;
            m_costText.text = m_selectedPaintCost.ToString();
            m_costObject.SetActive(true);
            m_choosePaintObject.SetActive(false);

            m_analyticsService.LogParameter("missionID", "NA");
            m_analyticsService.LogParameter("missionName", "hotelRenovation");
            m_analyticsService.LogParameter("missionType", "regular");

            m_analyticsService.LogParameter("UIAction", "click");
            var l_name = "paint" + m_selectedPaintID.ToString();
            m_analyticsService.LogParameter("UIName", l_name);
            var l_currentMenu = string.Format("{0}_{1}", "decorationPaint", l_name);
            m_analyticsService.LogParameter("UILocation", l_currentMenu);
            m_analyticsService.LogParameter("UIType", "button");

            m_analyticsService.LogEvent("uiInteraction");

            m_objectAcceptButton.SetActive(true);
            m_audioService.Play2DSound("ButtonSelect_Positive");

            // Only previews the colours on the room; nothing is bought until TriggerAcceptButton.
            m_sceneController.SetTemporaryRoomColours(paintData.m_primaryColour, paintData.m_secondaryColour);
        }

        void GenerateCatalog()
        {
            // Each element's index is its position in the list returned by GetAllData.
            var allPaintData = m_hotelDataService.PaintDataTable.GetAllData();
            var paintDataLength = allPaintData.Count;
            m_paintElements = new List<PaintUIElementView>(paintDataLength);

            GameObject element = null;
            PaintUIElementView elementView = null;

            for (int index = 0; index < paintDataLength; index++)
            {
                element = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathPaintElement, m_paintContainer);
                elementView = element.GetComponentOrAssert<PaintUIElementView>();
                // Each element receives this view, the data service and its index in the table.
                elementView.Initialise(this, m_hotelDataService, index);

                m_paintElements.Add(elementView);
            }
        }
    }
}
