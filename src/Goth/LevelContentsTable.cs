/*
 * Loads the level-content CSV into a dictionary keyed by each row's level-number column rather
 * than its line position, so level numbers need not be contiguous or in order. The header row is
 * skipped, duplicate level numbers are logged with the first kept, and lookups of unknown levels
 * log and return null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Goth
{
    public sealed class LevelContentsTable : CSVData
    {
        private Dictionary<int, LevelContentData> m_data;

        public LevelContentsTable(TextAsset csvFile) : base(csvFile)
        {
        }

        public LevelContentData GetData(int levelNumber)
        {
            LevelContentData retVal = null;

            if (m_data.ContainsKey(levelNumber))
            {
                retVal = m_data[levelNumber];
            }
            else
            {
                Debug.LogErrorFormat("Failed to find level content data for level '{0}'", levelNumber);
            }

            return retVal;
        }

        public List<int> GetAllLevelNumbers()
        {
            // Both list getters return new lists built from the dictionary, so their order follows
            // the dictionary's enumeration order.
            return new List<int>(m_data.Keys);
        }

        public List<LevelContentData> GetAllLevels()
        {
            return new List<LevelContentData>(m_data.Values);
        }

        protected override void BeginParse(int numRows)
        {
            // Capacity leaves out the header row.
            m_data = new Dictionary<int, LevelContentData>(numRows - 1);
        }

        protected override void ParseRow(int rowIndex, string[] data)
        {
            if (rowIndex > 0)
            {
                var contentData = new LevelContentData();
                contentData.Parse(data);

                // A duplicate level number is logged and the later row is dropped.
                if(m_data.ContainsKey(contentData.m_levelNumber))
                {
                    Debug.LogErrorFormat("Level content data already contains a key for level '{0}'", contentData.m_levelNumber);
                    return;
                }

                m_data.Add(contentData.m_levelNumber, contentData);
            }
        }
    }
}
