/*
 * A clickable level label. Initialise stores the zone and level numbers and sets the name text,
 * and the first click raises OnClick with those two numbers. Later clicks on the same button are
 * ignored.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using CoreFramework;

namespace Goth
{
	/// <summary>
	/// Level Selector UI Anchor Script
	/// </summary>
	public sealed class LevelSelectButton : MonoBehaviour, IPointerClickHandler
	{
		#region Delegates/Events

		public delegate void LoadTestLevelDelegate(int zoneNumber, int levelNumber);
		public event LoadTestLevelDelegate OnClick;

		#endregion

		#region Fields (Serialised)

		[SerializeField] TextMeshProUGUI m_textLevelName = null; 

		#endregion

		#region Fields (Non-Serialised)

		/// <summary>
		/// Set only when a click reaches at least one subscriber. A click with no OnClick
		/// subscribers leaves it false, so a later click can still fire.
		/// </summary>
		bool m_clicked = false;
		int m_levelNumber;
		int m_zoneNumber;
		
		#endregion

		private void Awake()
		{
			LanguageService languageService = GlobalDirector.Service<LanguageService>() as LanguageService;

			TMP_FontAsset font = languageService.GetCyrillicFont();


			if (font != null)
			{
				m_textLevelName.font = font;
			}
		}

		#region Public Methods

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!m_clicked && OnClick != null)
			{
				m_clicked = true;
				OnClick(m_zoneNumber, m_levelNumber);
			}
		}

		public void Initialise(int zoneNumber, int levelNumber, string levelName)
		{
			m_zoneNumber = zoneNumber;
			m_levelNumber = levelNumber;
			m_textLevelName.text = levelName;

		}

		#endregion
	}
}
