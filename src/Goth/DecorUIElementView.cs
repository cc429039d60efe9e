/*
 * Shows one decoration entry in the hotel renovation catalogue. Initialise stores the services and
 * data, instantiates the decor prefab under this entry and moves its sprites onto the UI sorting
 * layer. Refresh then compares the player's stars with the decor's requirement, switches the panel
 * between its locked and buyable looks, and mirrors side decor for the left or right slot.
 * TriggerPurchase logs the click and hands buyable decor to the scene controller. While the
 * tutorial darken state is on, purchases are blocked and the buy button is hidden.
 */
using System.Collections.Generic;
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
	public sealed class DecorUIElementView : MonoBehaviour
	{
		/// <summary>
		/// Added to each decor sprite's own sorting order, so the instantiated prefab draws above
		/// other UI-layer sprites while its pieces keep their relative order; a sprite at order 2
		/// ends at 1017.
		/// </summary>
		const int k_sortingOrder = 1015;

		[SerializeField]
		TextMeshProUGUI m_textTitle = default;

		[SerializeField]
		TextMeshProUGUI m_textStarsRequired = default;

		[SerializeField]
		TextMeshProUGUI m_textBuyButton = default;

		[SerializeField]
		GameObject m_objectStarsRequired = default;

		[SerializeField]
		GameObject m_objectBuyButton = default;

		[SerializeField]
		Image m_backingImage = default;

		[SerializeField]
		Sprite m_activeSprite = default;

		[SerializeField]
		Sprite m_inactiveSprite = default;

		[SerializeField]
		Material m_materialDefault = default;

		[SerializeField]
		Material m_materialGreyscale = default;

		[SerializeField, Space(10)]
		GameObject m_objectTitleDarken = default;

		[SerializeField]
		GameObject m_objectPanelDarken = default;

		[SerializeField, Space(10)]
		Canvas m_canvasTitleMain = default;

		[SerializeField]
		Canvas m_canvasTitleDarken = default;

		[SerializeField]
		Canvas m_canvasPanelDarken = default;


		AnalyticsService m_analyticsService;

		GothAudioService m_audioService;

		HotelSceneController m_sceneController;

		ProgressionService m_progressionService;

		/// <summary>
		/// Every SpriteRenderer under the instantiated prefab, captured once in Initialise so
		/// Refresh can swap their materials.
		/// </summary>
		List<SpriteRenderer> m_decorSprites;

		DecorData m_decorData;

		string m_roomId = string.Empty;

		/// <summary>
		/// Set only by Refresh; it stays false until the first Refresh, so a purchase attempt
		/// before then takes the negative-sound path.
		/// </summary>
		bool m_canBuy;

		GameObject m_decorObject;


		/// <summary>
		/// True while the tutorial darkens this entry; TriggerPurchase ignores clicks entirely in
		/// that state.
		/// </summary>
		bool m_darkened;


		/// <summary>
		/// Side decor uses a negative X scale to mirror the prefab for the right-hand slot, paired
		/// with a mirrored X position.
		/// </summary>
		readonly Vector3 k_sideDecorScaleNormal = new Vector3(115f, 115f, 1f);
		readonly Vector3 k_sideDecorScaleFlipped = new Vector3(-115f, 115f, 1f);

		readonly Vector3 k_sideDecorPositionNormal = new Vector3(290f, 90f, 0f);
		readonly Vector3 k_sideDecorPositionFlipped = new Vector3(-290f, 90f, 0f);

		readonly Vector3 k_centreDecorScale = new Vector3(100f, 100f, 1f);
		readonly Vector3 k_centreDecorPosition = new Vector3(0f, 90f, 0f);


		public DecorData DecorData { get { return m_decorData; } }


		void Awake()
		{
            // All three canvases go on the UI sorting layer, the same layer the decor sprites are
            // moved to in Initialise.
            m_canvasTitleMain.sortingLayerName = SortingLayerName.UI.ToString();
            m_canvasTitleDarken.sortingLayerName = SortingLayerName.UI.ToString();
            m_canvasPanelDarken.sortingLayerName = SortingLayerName.UI.ToString();

            m_objectTitleDarken.SetActive(false);
			m_objectPanelDarken.SetActive(false);

            var cyrillicFont = CoreFramework.GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null)
            {
                m_textTitle.font = cyrillicFont;
                m_textStarsRequired.font = cyrillicFont;
                m_textBuyButton.font = cyrillicFont;
            }
		}


		public void Initialise(
			HotelSceneController sceneController, 
			ProgressionService progressionService,
			DecorData decorData, 
			string decorName)
		{
			m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
			m_analyticsService = GlobalDirector.Service<AnalyticsService>();
			m_sceneController = sceneController;
			m_progressionService = progressionService;
			m_decorData = decorData;

			var prefabName = "Prefabs/Hotel/Decor/" + m_decorData.m_prefabName;
			// The prefab path is the fixed folder plus the decor's prefab name, and the instance
			// is parented to this entry's transform.
			m_decorObject = ResourceUtils.LoadAndInstantiateGameObject(prefabName, transform);
			// Side decor starts in its unflipped left-hand placement; Refresh may flip it later.
			if (m_decorData.m_decorType == DecorData.DecorType.Side)
			{
				m_decorObject.transform.localPosition = k_sideDecorPositionNormal;
				m_decorObject.transform.localScale = k_sideDecorScaleNormal;
			}
			else
			{
				m_decorObject.transform.localPosition = k_centreDecorPosition;
				m_decorObject.transform.localScale = k_centreDecorScale;
			}

			m_decorSprites = new List<SpriteRenderer>(m_decorObject.GetComponentsInChildren<SpriteRenderer>());

			foreach (var decorSprite in m_decorSprites)
            {
			    decorSprite.sortingLayerName = SortingLayerName.UI.ToString();
			    decorSprite.sortingOrder += k_sortingOrder;
            }

            m_textTitle.text = decorName;
		}


		public void Refresh(HotelSceneController.RenovationTarget renovationTarget)
		{
			// The entry is locked when total stars fall short. With 12 stars and 15 required, the
			// panel shows the inactive sprite, greyscale decor and the text 15, and the buy button
			// is hidden.
			var isLocked = m_progressionService.GetTotalStars() < m_decorData.m_starsRequired;

			m_backingImage.sprite = isLocked ? m_inactiveSprite : m_activeSprite;

			m_objectStarsRequired.SetActive(isLocked);
			m_objectBuyButton.SetActive(!isLocked);

			m_canBuy = !isLocked;

			foreach (var decorSprite in m_decorSprites)
			{
				decorSprite.material = isLocked ? m_materialGreyscale : m_materialDefault;
			}

			if (isLocked)
			{
				m_textStarsRequired.text = m_decorData.m_starsRequired.ToString();
			}
			else
			{
				m_textBuyButton.text = m_decorData.m_grindCost.ToString();
			}

			// Only the two side targets reposition the decor; any other target leaves the
			// transform set in Initialise or by an earlier Refresh.
			switch (renovationTarget)
			{
				case HotelSceneController.RenovationTarget.DecorLeft:
					m_decorObject.transform.localScale = k_sideDecorScaleNormal;
					m_decorObject.transform.localPosition = k_sideDecorPositionNormal;
				break;

				case HotelSceneController.RenovationTarget.DecorRight:
					m_decorObject.transform.localScale = k_sideDecorScaleFlipped;
					m_decorObject.transform.localPosition = k_sideDecorPositionFlipped;
				break;
			}
		}


		public void TriggerPurchase()
		{
			// Analytics is logged even when the decor is locked, so clicks on locked entries are
			// recorded before the negative sound plays.
			if (!m_darkened)
			{
			    m_analyticsService.LogParameter("missionID", "NA");
			    m_analyticsService.LogParameter("missionType", "regular");
			    m_analyticsService.LogParameter("UIAction", "click");
			    // For an id of 7 this gives decoration7, and the location becomes
			    // decorationCatalogue_decoration7.
			    var uiName = "decoration" + m_decorData.m_id;
			    m_analyticsService.LogParameter("UIName", uiName);
			    var uiLocation = string.Format("{0}_{1}", "decorationCatalogue", uiName);
			    m_analyticsService.LogParameter("UILocation", uiLocation);
			    m_analyticsService.LogParameter("UIType", "button");
			    m_analyticsService.LogEvent("uiInteraction");

                if (m_canBuy)
				{
                    m_audioService.Play2DSound("ButtonSelect_Positive");
                    m_sceneController.TriggerPurchaseDecor(m_decorData.m_id, m_decorData.m_grindCost);
				}
				else
				{
					m_audioService.Play2DSound("ButtonSelect_Negative");
				}
			}
		}


		public void SetTutorialDarkenState(bool state)
		{
			m_darkened = state;

			m_objectTitleDarken.SetActive(m_darkened);
			m_objectPanelDarken.SetActive(m_darkened);

			// The buy button is hidden while darkened and shown again when the state is cleared.
			m_objectBuyButton.SetActive(!m_darkened);
		}
	}
}
