/*
 * Loads the paint CSV into a dictionary keyed by paint id, which is the row index minus one, so
 * the first line after the header is paint 0, the default. Lookups of unknown ids log and return
 * null, and GetAllData returns a new list each call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Goth
{
    public sealed class PaintDataTable : CSVData
    {
        private Dictionary<int, PaintData> m_data;

        public PaintDataTable(TextAsset csvFile) : base(csvFile)
        {
        }

        public PaintData GetData(int paintID)
        {
            PaintData retVal = null;

            if(m_data.ContainsKey(paintID))
            {
                retVal = m_data[paintID];
            }
            else
            {
                Debug.LogErrorFormat("Failed to find paint data for paintID '{0}'", paintID);
            }

            return retVal;
        }

        public List<PaintData> GetAllData()
        {
            return new List<PaintData>(m_data.Values);
        }

        protected override void BeginParse(int numRows)
        {
            // Capacity leaves out the header row.
            m_data = new Dictionary<int, PaintData>(numRows - 1);
        }

        protected override void ParseRow(int rowIndex, string[] data)
        {
            if(rowIndex > 0)
            {
                var contentData = new PaintData();
                contentData.Parse(rowIndex - 1, data);

                // A duplicate id is logged and the first entry kept.
                if(m_data.ContainsKey(contentData.m_id))
                {
                    Debug.LogErrorFormat("Paint data table already contains a key for paintID '{0}'", contentData.m_id);
                    return;
                }

                m_data.Add(contentData.m_id, contentData);
            }
        }
    }
}
