/*
 * Serves as the base for a settings service that saves one encrypted JSON file and leaves the data
 * format to subclasses through abstract Serialize and Deserialize. On construction it registers
 * with the save and clear services. It saves at the next ServiceUpdate after a subclass sets
 * m_save, and it also saves whenever the application pauses. Default settings come from a
 * Resources text asset.
 */
using CoreFramework;
using CoreFramework.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public abstract class SettingsService : Service, ISavable, IClearable, ISerializable
    {
        protected const string k_keyDataHeader = "SettingsData";

        //Save/Load
        protected const string k_filePath = "SettingsData.json";

        protected const string k_settingsDefaultResourcePath = "Metadata/StartupSaveData/DefaultSettingsData";

        private const bool k_encrypted = true;

        protected bool m_save = false;

        protected SaveDataService m_saveDataService;

        public SettingsService()
        {
            // The service is cached before the registration calls, because RegisterSavable uses
            // this field.
            m_saveDataService = GlobalDirector.Service<SaveDataService>();

            RegisterSavable();
            RegisterClearable();
        }

        /// <summary>
        /// Save casts the result to Dictionary&lt;string, object&gt;, so overrides must return that
        /// type or a subclass of it.
        /// </summary>
        public abstract object Serialize();
        public abstract void Deserialize(object data);

        public override void ServiceUpdate()
        {
            if (m_save)
            {
                m_save = false;
                Save();
            }
        }

        public override void OnApplicationPause()
        {
            // This writes even when m_save is false, so the settings are saved on every pause.
            Save();
        }

        public override bool IsServiceReady()
        {
            return true;
        }

        #region SavingLoading implementation
        /// <summary>
        /// Loads from persisted data
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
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

        public void LoadDefaultData()
        {
            var asset = Resources.Load<TextAsset>(k_settingsDefaultResourcePath);
            if (asset != null)
            {
                object root = JsonWrapper.ParseJsonFromTextAsset(asset);
                Deserialize(root);
            }
            else
            {
                // A missing asset leaves the current settings unchanged and only logs a warning.
                Debug.LogWarningFormat("Failed to load default bank data from: {0}", k_settingsDefaultResourcePath);
            }
        }

        /// <summary>
        /// Save settings data
        /// </summary>
        /// <param name="immediate">If true, saving will happen immediately instead of at the end of frame</param>
        public void Save(bool immediate = false)
        {
            var data = (Dictionary<string, object>)Serialize();
            // Encryption is passed here as a literal true, matching the k_encrypted value that
            // Load uses to read the file.
            m_saveDataService.Save(k_filePath, data, immediate, true);
        }

        /// <summary>
        /// Registers this class as a savable data manager
        /// </summary>
        public void RegisterSavable()
        {
            m_saveDataService.RegisterSavable(this);
        }

        public string GetRelativeFilePath()
        {
            return k_filePath;
        }
        #endregion SavingLoading implementation

        /// <summary>
        /// This does nothing here; subclasses override it to reset their settings when the clear
        /// service calls it.
        /// </summary>
        public virtual void ClearData()
        {
        }

        #region IClearable implementation
        /// <summary>
        /// Registers this class as a clearable
        /// </summary>
        public void RegisterClearable()
        {
            GlobalDirector.Service<ClearDataService>().RegisterClearable(this);
        }
        #endregion IClearable implementation
    }
}
