/*
 * Loads the decor CSV into a dictionary keyed by decor id, where the id is the row index minus
 * one, so the first line after the header is decor 0. Alongside it, a list of resource paths is
 * built from each prefab name. Lookups log and return null for unknown ids, and the unlock check
 * compares star totals against every decor's requirement.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Goth
{
    public sealed class DecorDataTable : CSVData
    {
        private Dictionary<int, DecorData>  m_data;
        private List<string>                m_allPrefabPaths;

        public DecorDataTable(TextAsset csvFile) : base(csvFile)
        {
        }

        public DecorData GetData(int decorID)
        {
            DecorData retVal = null;

            if(m_data.ContainsKey(decorID))
            {
                retVal = m_data[decorID];
            }
            else
            {
                Debug.LogErrorFormat("Failed to find decor data for decorID '{0}'", decorID);
            }

            return retVal;
        }

        public List<DecorData> GetAllData()
        {
            // A new list each call, so callers can change it without touching the table.
            return new List<DecorData>(m_data.Values);
        }

        public List<string> GetAllPrefabPaths()
        {
            // Returns the table's own list, not a copy, so changes made by a caller show up in
            // later calls.
            return m_allPrefabPaths;
        }

        /// <summary>
        /// True when any decor's requirement lies in the range above previous and up to current:
        /// going from 3 to 5 stars unlocks a decor needing 5 but not one needing 3.
        /// </summary>
        public bool IsNewDecorUnlocked(int previousNumStars, int currentNumStars)
        {
            bool isNewUnlocked = false;

            foreach(KeyValuePair<int, DecorData> entry in m_data)
            {
                if(entry.Value.m_starsRequired > previousNumStars && entry.Value.m_starsRequired <= currentNumStars)
                {
                    isNewUnlocked = true;
                    break;
                }
            }

            return isNewUnlocked;
        }

        protected override void BeginParse(int numRows)
        {
            // Capacity leaves out the header row.
            m_data = new Dictionary<int, DecorData>(numRows - 1);
            m_allPrefabPaths = new List<string>(numRows - 1);
        }

        protected override void ParseRow(int rowIndex, string[] data)
        {
            // Row 0 is the header and is skipped.
            if(rowIndex > 0)
            {
                var contentData = new DecorData();
                contentData.Parse(rowIndex - 1, data);

                // On a duplicate id the first entry is kept and its prefab path is not added
                // again.
                if(m_data.ContainsKey(contentData.m_id))
                {
                    Debug.LogErrorFormat("Decor data table already contains a key for decorID '{0}'", contentData.m_id);
                    return;
                }

                m_data.Add(contentData.m_id, contentData);
                m_allPrefabPaths.Add("Prefabs/Hotel/Decor/" + contentData.m_prefabName);
            }
        }
    }
}
