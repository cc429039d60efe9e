using System;
using System.Collections.Generic;
using CoreFramework.Json;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// Reads metadata records of type T from JSON text assets in a Resources folder: one file per
    /// record, the file name (without extension) being the record's id. Subclasses set m_basePath
    /// and m_loaderBehaviour in Init.
    ///
    /// With LoadAllAtInit every file in the folder is read when the loader is initialised. With
    /// LoadIndividuallyWhenNeeded each record is read the first time GetItem asks for it; a
    /// registry (LoadRegistry) can list the ids, and then GetAllItems reads those. Ids are matched
    /// without regard to case.
    /// </summary>
    public abstract class MetadataLoader<T> where T : IMetaDataSerializable, new()
    {
        #region Protected
        /// <summary>
        /// The Resources folder of the registries.
        /// </summary>
        protected const string k_registryPath = "Metadata/Registries/";

        /// <summary>
        /// The Resources folder of the records, with or without a trailing slash.
        /// </summary>
        protected string m_basePath = string.Empty;
        protected LoaderBehaviour m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        #endregion

        #region Private
        private readonly Dictionary<string, T> m_items = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> m_itemOrder = new List<string>();
        private readonly HashSet<string> m_missingItems = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private List<string> m_registry;
        private bool m_allItemsLoaded;
        private bool m_initialised;
        #endregion

        #region Abstract
        /// <summary>
        /// Sets m_basePath and m_loaderBehaviour, and loads a registry if there is one.
        /// </summary>
        protected abstract void Init();
        #endregion

        #region Public
        /// <summary>
        /// Runs Init, then reads every record if the loader loads all at init. Runs once; the
        /// metadata service calls it when it creates the loader.
        /// </summary>
        public void Initialise()
        {
            if (m_initialised)
            {
                return;
            }
            m_initialised = true;

            Init();

            if (m_loaderBehaviour == LoaderBehaviour.LoadAllAtInit)
            {
                LoadAllItems();
            }
        }

        /// <summary>
        /// The record with this id, or null (with a warning) when there is no such file.
        /// </summary>
        public T GetItem(string currKey)
        {
            Initialise();

            if (string.IsNullOrEmpty(currKey))
            {
                Debug.LogWarningFormat("{0}: asked for an item with no id", GetType().Name);
                return default(T);
            }

            T item;
            if (m_items.TryGetValue(currKey, out item))
            {
                return item;
            }

            if (!m_allItemsLoaded && !m_missingItems.Contains(currKey))
            {
                TextAsset asset = Resources.Load<TextAsset>(GetItemPath(currKey));
                if (asset != null && AddItem(currKey, asset))
                {
                    return m_items[currKey];
                }
                m_missingItems.Add(currKey);
            }

            Debug.LogWarningFormat("{0}: no item '{1}' in '{2}'", GetType().Name, currKey, m_basePath);
            return default(T);
        }

        /// <summary>
        /// Every record: those listed in the registry when there is one, otherwise every file in
        /// the folder. In registry order, otherwise in the order the files were read.
        /// </summary>
        public List<T> GetAllItems()
        {
            Initialise();

            if (m_registry != null)
            {
                List<T> registryItems = new List<T>();
                foreach (string id in m_registry)
                {
                    T item = GetItem(id);
                    if (item != null)
                    {
                        registryItems.Add(item);
                    }
                }
                return registryItems;
            }

            LoadAllItems();

            List<T> items = new List<T>(m_itemOrder.Count);
            foreach (string id in m_itemOrder)
            {
                items.Add(m_items[id]);
            }
            return items;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Reads the list of ids from a JSON text asset holding an array of ids.
        /// </summary>
        protected void LoadRegistry(string registryPath)
        {
            TextAsset asset = Resources.Load<TextAsset>(registryPath);
            if (asset == null)
            {
                Debug.LogErrorFormat("{0}: registry '{1}' not found", GetType().Name, registryPath);
                return;
            }

            List<object> ids = JsonWrapper.ParseJsonFromTextAsset(asset) as List<object>;
            if (ids == null)
            {
                Debug.LogErrorFormat("{0}: registry '{1}' does not list any ids", GetType().Name, registryPath);
                return;
            }

            m_registry = new List<string>();
            foreach (object id in ids)
            {
                string text = id.AsString();
                if (!string.IsNullOrEmpty(text))
                {
                    m_registry.Add(text);
                }
            }
        }
        #endregion

        #region Private Methods
        private void LoadAllItems()
        {
            if (m_allItemsLoaded)
            {
                return;
            }
            m_allItemsLoaded = true;

            TextAsset[] assets = Resources.LoadAll<TextAsset>(GetFolderPath());
            if (assets == null || assets.Length == 0)
            {
                Debug.LogWarningFormat("{0}: no items found in '{1}'", GetType().Name, m_basePath);
                return;
            }

            foreach (TextAsset asset in assets)
            {
                if (asset == null || m_items.ContainsKey(asset.name))
                {
                    continue;
                }
                AddItem(asset.name, asset);
            }
        }

        /// <summary>
        /// Parses one record. A file that cannot be read as a T is logged and skipped.
        /// </summary>
        private bool AddItem(string id, TextAsset asset)
        {
            object data = JsonWrapper.ParseJsonFromTextAsset(asset);
            if (data == null)
            {
                Debug.LogErrorFormat("{0}: item '{1}' in '{2}' is not valid JSON", GetType().Name, id, m_basePath);
                return false;
            }

            T item = new T();
            item.m_id = id;
            try
            {
                item.Deserialize(data);
            }
            catch (Exception exception)
            {
                Debug.LogErrorFormat("{0}: failed to read item '{1}' - {2}", GetType().Name, id, exception);
                return false;
            }

            if (string.IsNullOrEmpty(item.m_id))
            {
                item.m_id = id;
            }

            m_items[id] = item;
            m_itemOrder.Add(id);
            return true;
        }

        private string GetFolderPath()
        {
            return string.IsNullOrEmpty(m_basePath) ? string.Empty : m_basePath.TrimEnd('/');
        }

        private string GetItemPath(string id)
        {
            string folder = GetFolderPath();
            return string.IsNullOrEmpty(folder) ? id : folder + "/" + id;
        }
        #endregion
    }
}
