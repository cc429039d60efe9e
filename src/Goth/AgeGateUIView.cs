/*
 * Turns a scrolling column of age labels into a chosen age. Awake fills one text with 399 rows.
 * Update stops slow coasting and snaps to a whole row. TriggerConfirm reads the row and raises
 * OnAgeSelected with an age of 1 to 99. All three rely on the same link between row r and
 * normalized position p, p = 1 - r/398, so the row count and k_ageRange must stay in step.
 */
using System;
using System.Text;
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    public sealed class AgeGateUIView : MonoBehaviour
    {
        private const int k_ageMin = 0;
        private const int k_ageMax = 398;
        /// <summary>
        /// Row steps from top to bottom: row 0 sits at normalized position 1 and row 398 at 0.
        /// </summary>
        private const int k_ageRange = 398;
        /// <summary>
        /// Starting row, which shows the label 4.
        /// </summary>
        private const int k_minClampIndex = 3;
        private const int k_maxClampIndex = 103;
        private const float k_scrollRectMaxVelocity = 75f;
        private const float k_minAgeScrollPosition = 0.9927136f;
        private const float k_startAgeScrollPosition = 0.99246234f;
        private const float k_maxAgeScrollPosition = 0.74095476f;
        public event Action<int> OnAgeSelected;

        [SerializeField]
        private TextMeshProUGUI m_textAges;

        [SerializeField]
        private ScrollRect m_scrollRect;

        [SerializeField]
        private GothScrollView m_scrollView;

        /// <summary>
        /// False until Update has run its first-frame reset of the scroll position.
        /// </summary>
        private bool m_firstLaunchResetComplete;

        private StringBuilder m_stringBuilder = new StringBuilder();

        private void Awake()
        {
            m_stringBuilder.Length = 0;
            // Rows 0-98, 100-198, 200-298 and 300-398 each show 1 to 99. Rows 99, 199 and 299 fall
            // through every branch and show a dash.
            for (int index = 0; index <= k_ageMax; index += 1)
            {
                if (index < 99) 
                {
                    m_stringBuilder.Append(index+1);
                }else if (index > 99 && index <= 198) 
                {
                    m_stringBuilder.Append(index - 100 + 1);
                }else if (index >= 200 && index <= 298) 
                {
                    m_stringBuilder.Append(index - 200 + 1);
                }else if (index >= 300 && index <= 398) 
                {
                    m_stringBuilder.Append(index - 300 + 1);
                }else{
                    m_stringBuilder.Append("-");
                }

                // There is no newline after the last row, so the text has exactly 399 lines for
                // rows 0 to 398.
                if (index < k_ageMax)
                {
                    m_stringBuilder.Append('\n');
                }
            }
            m_textAges.text = m_stringBuilder.ToString();

            ClampToScrollIndex(k_minClampIndex);
            m_firstLaunchResetComplete = false;
        }

        private void Update()
        {
            int currentRow = 0;
            bool snapToRow = false;

            //Stop weird behaviour
            float verticalVelocity = Mathf.Abs(m_scrollRect.velocity.y);
            // Only a slow coast that is not being dragged is halted and snapped; faster flings
            // keep moving until they drop below 75.
            if(verticalVelocity != 0 && verticalVelocity < k_scrollRectMaxVelocity && !m_scrollView.ActivelyDragged){
                m_scrollRect.velocity = Vector2.zero;
                snapToRow = true;
            }
            if (m_firstLaunchResetComplete)
            {
                // Example: position 0.5 gives 398 * 0.5 = 199, the dash row.
                currentRow = Mathf.RoundToInt(k_ageRange * (1.0f - m_scrollRect.verticalNormalizedPosition));
            }
            else
            {
                m_scrollRect.StopMovement();
                m_scrollRect.verticalNormalizedPosition = k_startAgeScrollPosition;
                // The snap below replaces the start constant with 1 - 3/398 on this same frame.
                currentRow = k_minClampIndex;
                m_firstLaunchResetComplete = true;
                snapToRow = true;
            }
            
            if(snapToRow){
                ClampToScrollIndex(currentRow);
            }
        }

        public void TriggerConfirm()
        {
            // Same mapping as Update; for example, row 150 gives 150 - 100 + 1 = 51.
            int verticalPos = Mathf.RoundToInt(k_ageRange * (1.0f - m_scrollRect.verticalNormalizedPosition));
            int age = 0;
            if (verticalPos < 99) 
            {
                age = verticalPos + 1;
            }else if (verticalPos > 99 && verticalPos <= 198) 
            {
                age = verticalPos - 100 + 1;
            }else if (verticalPos >= 200 && verticalPos <= 298) 
            {
                age = verticalPos - 200 + 1;
            }else if (verticalPos >= 300 && verticalPos <= 398) 
            {
                age = verticalPos - 300 + 1;
            }
            
            // Dash rows and out-of-range rows leave age at 0, so they are logged instead of
            // raised.
            if (age > 0 && age < 100)
            {
                OnAgeSelected.SafeInvoke(age);
            }
            else
            {
                Debug.LogError("Got invalid age of:"+age);
            }
        }

        public void TriggerPrivacyPolicy()
        {
            Application.OpenURL("https://www.publisher.example/privacy_policy_none_multiview.html");
        }

        public void TriggerTermsOfService()
        {
            Application.OpenURL("https://www.publisher.example/terms_of_use_none_multiview.html");
        }

        private void ClampToScrollIndex(int index)
        {
            float verticalNormPosition = 1.0f - ( ((float)index) / k_ageRange);
            m_scrollRect.verticalNormalizedPosition = verticalNormPosition;
        }
    }
}
