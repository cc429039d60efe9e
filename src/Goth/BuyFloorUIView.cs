/*
 * Shows the floor-purchase button in the hotel scene. A scene controller passed to Initialise
 * receives the purchase request, and Refresh moves the button and writes its cost. Pressing the
 * button logs a uiInteraction analytics event with its parameters, then asks the controller to buy
 * the floor.
 */
using TMPro;
using CoreFramework;
using UnityEngine;

namespace Goth
{
	public sealed class BuyFloorUIView : MonoBehaviour
	{
		[SerializeField]
		TextMeshProUGUI m_costText = default;



		HotelSceneController m_sceneController;


        void Awake()
        {
            // The Cyrillic font is swapped in only when the language service returns one;
            // otherwise the serialized font is kept.
            var cyrillicFont = CoreFramework.GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null)
            {
                m_costText.font = cyrillicFont;
            }
        }


		public void Initialise(HotelSceneController sceneController)
		{
			m_sceneController = sceneController;
		}


		public void TriggerBuyFloor()
		{
            var analytics = GlobalDirector.Service<AnalyticsService>();
            analytics.LogParameter("missionName", "hotelRenovation");
            analytics.LogParameter("missionID", "NA");
            analytics.LogParameter("missionType", "regular");
            analytics.LogParameter("UIAction", "click");
            var uiName = "buyRoom";
            analytics.LogParameter("UIName", uiName);
            // Yields hotel_buyRoom.
            var uiLocation = string.Format("{0}_{1}", "hotel", uiName);
            analytics.LogParameter("UILocation", uiLocation);
            analytics.LogParameter("UIType", "button");
            analytics.LogEvent("uiInteraction");

			// Initialise must have run first, since the controller reference is only set there.
			m_sceneController.TriggerPurchaseFloor();
		}


		public void Refresh(Vector3 targetPosition, int grindCost)
		{
			transform.localPosition = targetPosition;

			m_costText.text = grindCost.ToString();
		}
	}
}
