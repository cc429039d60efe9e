/*
 * Tracks how many times each encounter ID has been hit, keeping a string-to-count map that is
 * saved to an encrypted JSON file. The constructor registers the instance with the save and clear
 * services, and those services then drive Load, Save and ClearData through the interfaces.
 * SetEncountered raises a count and can save at once. IsEncountered and the count query read the
 * same map and treat a missing ID as zero. Serialize and Deserialize convert between the map and
 * the plain dictionary that the JSON layer reads and writes.
 */
using CoreFramework.Json;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
    public class FirstEncounterService : CoreFramework.Service, CoreFramework.ISavable, CoreFramework.IClearable, CoreFramework.Json.ISerializable
    {
        //Members
        //File information
        private const string k_filePath = "FirstEncounters.json";
        private const int k_minimumNumberOfEncounters = 0;
        private const bool k_encrypted = true;
        //Tracking
        private Dictionary<string, int> m_encounters = new Dictionary<string, int>();

        /// <summary>
        /// Both registrations go through GlobalDirector, so SaveDataService and ClearDataService
        /// must already be available when this service is constructed.
        /// </summary>
        public FirstEncounterService()
        {
            RegisterSavable();
            RegisterClearable();
        }

        public object Serialize()
        {
            // Counts are copied into an object-valued dictionary because Save casts the result to
            // Dictionary<string, object>; each int is boxed.
            Dictionary<string, object> root = new Dictionary<string, object>();
            
            foreach (KeyValuePair<string, int> kvp in m_encounters)
            {
                root.Add(kvp.Key, kvp.Value);
            }
            return root;
        }

        public void Deserialize(object data)
        {
            m_encounters.Clear();
            // The loaded dictionary replaces the field outright, so any counts held before loading
            // are discarded.
            m_encounters = data.AsDictionary<string, int>();

        }

        /// <summary>
        /// Loads from persisted data
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
            // When no persistent file exists this returns false and leaves the in-memory counts as
            // they are.
            var wasLoaded = false;
            // load real data
            if (FileSystem.DoesFileExist(k_filePath, FileSystem.Location.Persistent))
            {
                var root = JsonWrapper.ParseJsonFile(k_filePath, k_encrypted);
                Deserialize(root);
                wasLoaded = true;
            }
            return wasLoaded;
        }

        /// <summary>
        /// Save encounters data
        /// </summary>
        /// <param name="immediate">If true, saving will happen immediately instead of at the end of frame</param>
        public void Save(bool immediate = false)
        {
            var data = (Dictionary<string, object>)Serialize();
            GlobalDirector.Service<SaveDataService>().Save(k_filePath, data, immediate, k_encrypted);
        }

        /// <summary>
        /// Registers this class as a savable data manager
        /// </summary>
        public void RegisterSavable()
        {
            GlobalDirector.Service<SaveDataService>().RegisterSavable(this);
        }

        /// <summary>
        /// This does nothing, so when no save file exists every encounter starts at a count of
        /// zero.
        /// </summary>
        public void LoadDefaultData()
        {
        }

        public string GetRelativeFilePath()
        {
            return k_filePath;
        }

        /// <summary>
        /// Registers this class as a clearable
        /// </summary>
        public void RegisterClearable()
        {
            GlobalDirector.Service<ClearDataService>().RegisterClearable(this);
        }

        public void ClearData()
        {
            m_encounters.Clear();
        }

        public void SetEncountered(string encounterID, bool forceSave = false)
        {
            // The new count is the current one plus one, so a first call stores 1 and a third call
            // stores 3.
            m_encounters.AddOrUpdate(encounterID, GetNumberOfTimesEcountered(encounterID) + 1);

            if (forceSave)
            {
                // Save is called without immediate, so the write takes SaveDataService's
                // non-immediate path.
                Save();
            }
        }

        public void RemoveEncounter(string encounterID)
        {
            if(m_encounters.ContainsKey(encounterID))
            {
                // This drops the whole count rather than lowering it by one, so IsEncountered
                // returns false afterwards.
                m_encounters.Remove(encounterID);
            }
            else
            {
                Debug.LogWarning(string.Format("Encounter has not been encountered - {0}", encounterID));
            }   
        }

        public void ClearEncounters()
        {
            m_encounters.Clear();
        }

        public bool IsEncountered(string encounterID)
        {
            return GetNumberOfTimesEcountered(encounterID) > 0;
        }

        public int GetNumberOfTimesEcountered(string encounterID)
        {
            var count = 0;
            // A missing ID leaves count at 0, which IsEncountered reads as not encountered.
            if(m_encounters.ContainsKey(encounterID))
            {
                m_encounters.TryGetValue(encounterID, out count);
            }
            return count;
        }
    }

}
