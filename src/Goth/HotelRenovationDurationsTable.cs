/*
 * Maps a count of unique renovations to a duration, using CSV rows after the header that each hold
 * a threshold and a duration in seconds. The lookup takes the row with the last threshold not
 * above the count, and the search assumes thresholds ascend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public sealed class HotelRenovationDurationsTable : CSVData
    {
        private List<int> m_thresholds;
        private List<int> m_durations;
        private int m_numThresholds;

        public HotelRenovationDurationsTable(TextAsset csvFile) : base(csvFile)
        {
        }

        protected override void BeginParse(int numRows)
        {
            m_numThresholds = numRows - 1;
            m_thresholds    = new List<int>(m_numThresholds);
            m_durations     = new List<int>(m_numThresholds);
        }

        protected override void ParseRow(int rowIndex, string[] data)
        {
            if(rowIndex > 0)
            {
                m_thresholds.Add(ParseUtils.ParseInt(data[0]));
                m_durations.Add(ParseUtils.ParseInt(data[1]));
            }
        }

        /// <summary>
        /// Stops at the first threshold above the count and steps back one row; if none is above,
        /// it uses the last row. With thresholds 0, 5, 10 and durations 60, 120, 300, a count of 7
        /// stops at 10 and gives 120 seconds, and a count of 12 gives 300 seconds.
        /// </summary>
        public TimeSpan GetRenovationDuration(int numUniqueRenovations)
        {
            int indexDurationToUse = 0;

            for(; indexDurationToUse < m_numThresholds; ++indexDurationToUse)
            {
                if(m_thresholds[indexDurationToUse] > numUniqueRenovations)
                {
                    --indexDurationToUse;
                    break;
                }
            }

            if(indexDurationToUse >= m_numThresholds)
            {
                indexDurationToUse = m_numThresholds - 1;
            }

            // The third argument is seconds, so a value of 90 gives a duration of one minute
            // thirty.
            return new TimeSpan(0, 0, m_durations[indexDurationToUse]);
        }
    }
}
