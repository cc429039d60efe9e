/*
 * Shows one sub-objective row in level select: a description line, a star that is filled or empty
 * according to completion, and at most one icon picked by the sub-objective's runtime type. Awake
 * can swap the description font once, and Refresh repaints the same row each time it is called, so
 * the row can be reused for another sub-objective.
 */
using CoreFramework;
using System;
using TMPro;
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// UI for sub-objective. 
    /// </summary>
    public sealed class LSSubObjectiveUIView : MonoBehaviour
    {

        #region Public Attributes and Variables
        #endregion // Public Attributes and Variables


        #region Private Attributes and Variables
        #region Unity Editor
        [SerializeField] private GameObject m_starComplete;
        [SerializeField] private GameObject m_starIncomplete;
        [SerializeField] private GameObject m_iconFinish;
        [SerializeField] private GameObject m_iconTime;
        [SerializeField] private GameObject m_iconShrunkenHead;
        [SerializeField] private GameObject m_iconScore;
        [SerializeField] private TextMeshProUGUI m_textDescription;
        #endregion // Unity Editor
        #endregion // Private Attributes and Variables


        #region MonoBehaviour Functions

		private void Awake()
		{
			// When the language service returns null, the font assigned in the prefab is kept.
			TMP_FontAsset font = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

			if (font != null)
			{
				m_textDescription.font = font;
			}
		}

		#endregion // MonoBehaviour Functions


		#region Public Functions
		/// <summary>
		/// Refresh this UI instance.
		/// </summary>
		/// <param name="description">Description of this sub-objective, displayed in small text.</param>
		/// <param name="subObjectiveType">Sub-objective type displayed in tiny text above the small text.</param>
		/// <param name="complete">Is this subjective complete, for win stars.</param>
		public void Refresh(string description, Type subObjectiveType, bool complete)
        {
            m_textDescription.text = description;

            // All four icons are cleared first, so a row that is refreshed with a different type
            // never shows two icons at once.
            m_iconFinish.SetActive(false);
            m_iconTime.SetActive(false);
            m_iconShrunkenHead.SetActive(false);
            m_iconScore.SetActive(false);

            // Exactly one of the two star objects is active for either value of complete.
            m_starComplete.SetActive(complete);
            m_starIncomplete.SetActive(!complete);

            // Matching uses exact type equality, so a subclass, an unlisted type or null leaves
            // every icon hidden; for example typeof(SubObjectiveCollect) turns on only the
            // shrunken-head icon.
            if (subObjectiveType == typeof(SubObjectiveTime))
            {
                m_iconTime.SetActive(true);
            }
            else if (subObjectiveType == typeof(SubObjectiveScore))
            {
                m_iconScore.SetActive(true);
            }
            else if (subObjectiveType == typeof(SubObjectiveCollect))
            {
                m_iconShrunkenHead.SetActive(true);
            }
            else if (subObjectiveType == typeof(SubObjectiveEndLevel))
            {
                m_iconFinish.SetActive(true);
            }
         }
        #endregion // Public Functions
    }
}
