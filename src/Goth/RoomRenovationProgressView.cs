/*
 * Places and updates the renovation timer shown over a hotel room. SetActive switches it on or
 * off. While it is on, the first Update moves the marker beside the room being renovated and picks
 * the progress or complete display. Later Updates refresh the remaining time until it reaches
 * zero, then switch to the complete display and stop. Initialise must supply the data service
 * before the first active Update.
 */
using CoreFramework;
using TMPro;
using UnityEngine;

namespace Goth
{
    public sealed class RoomRenovationProgressView : MonoBehaviour
    {
        const int k_timeFontSize = 20;

        [SerializeField]
        GameObject m_objectRenovationProgress;
        [SerializeField]
        GameObject m_objectRenovationComplete;
        [SerializeField]
        TextMeshProUGUI m_textRenovationTime;

        HotelDataService m_dataService;

        /// <summary>
        /// m_state means updates are running; m_refreshed records whether the first placement pass
        /// has run since the last SetActive.
        /// </summary>
        bool m_state;
        bool m_refreshed;

        void Awake()
        {
            m_objectRenovationProgress.SetActive(false);
            m_objectRenovationComplete.SetActive(false);

            var cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null)
            {
                m_textRenovationTime.font = cyrillicFont;
            }
        }

        void Update()
        {
            if (m_state)
            {
                if (!m_refreshed)
                {
                    m_refreshed = true;

                    bool showProgress = false;
                    bool showComplete = false;

                    if (m_dataService.RenovationInProgress())
                    {
                        // Doing this here because the room may not have been built yet
                        var offset = HotelFactory.k_floorOffset * m_dataService.HotelData.m_renovationData.m_floor;
                        // The offset is k_floorOffset times the floor number, moved 4.25 units in
                        // x by room parity; for example, room 3 on floor 2 gives twice
                        // k_floorOffset with x reduced by 4.25.
                        if (m_dataService.HotelData.m_renovationData.m_room % 2 > 0)
                        {
                            // odd index is a right side room
                            offset.x -= 4.25f;
                        }
                        else
                        {
                            // even index is a left side room
                            offset.x += 4.25f;
                        }
                        transform.localPosition = offset;

                        var timeRemaining = m_dataService.GetRenovationTimeRemaining();
                        // Zero or less counts as finished and shows the complete display instead
                        // of a time.
                        if (timeRemaining > 0)
                        {
                            showProgress = true;
                            m_textRenovationTime.text = TimeUtils.GetFormattedTime(timeRemaining, k_timeFontSize);
                        }
                        else
                        {
                            showComplete = true;
                        }
                    }

                    m_objectRenovationComplete.SetActive(showComplete);
                    m_objectRenovationProgress.SetActive(showProgress);
                    // Updates keep running only while the progress display is showing; with no
                    // renovation, or one already finished, they stop here.
                    m_state = showProgress;
                }
                else
                {
                    // Later frames only rewrite the time text; the position is not computed again.
                    var timeRemaining = m_dataService.GetRenovationTimeRemaining();
                    if (timeRemaining > 0)
                    {
                        m_textRenovationTime.text = TimeUtils.GetFormattedTime(timeRemaining, k_timeFontSize);
                    }
                    else
                    {
                        m_objectRenovationComplete.SetActive(true);
                        m_objectRenovationProgress.SetActive(false);
                        m_state = false;
                    }
                }
            }
        }

        public void Initialise(HotelDataService dataService)
        {
            m_dataService = dataService;
        }

        public void SetActive(bool state)
        {
            m_state = state;
            // Clearing m_refreshed makes the next active Update place the marker again and choose
            // the display afresh.
            m_refreshed = false;

            if (!m_state)
            {
                m_objectRenovationComplete.SetActive(false);
                m_objectRenovationProgress.SetActive(false);
            }
        }
    }
}
