using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// Hands out the loader of each metadata type. Directors map each metadata type to a loader
    /// class with SetDefaultLoader; the loader is created, initialised and cached the first time
    /// GetLoader asks for it.
    /// </summary>
    public class MetadataService : Service
    {
        #region Private
        private readonly Dictionary<Type, Type> m_defaultLoaderTypes = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, object> m_loaders = new Dictionary<Type, object>();
        #endregion

        #region Public
        /// <summary>
        /// Makes loaderType (a MetadataLoader of metadataType) the loader of metadataType. A loader
        /// already created for that type is dropped.
        /// </summary>
        public void SetDefaultLoader(Type metadataType, Type loaderType)
        {
            if (metadataType == null || loaderType == null)
            {
                Debug.LogError("MetadataService: SetDefaultLoader needs both a metadata type and a loader type");
                return;
            }

            Type expectedBase;
            try
            {
                expectedBase = typeof(MetadataLoader<>).MakeGenericType(metadataType);
            }
            catch (ArgumentException)
            {
                Debug.LogErrorFormat("MetadataService: '{0}' is not a metadata type (IMetaDataSerializable with a parameterless constructor)", metadataType.Name);
                return;
            }

            if (!expectedBase.IsAssignableFrom(loaderType) || loaderType.IsAbstract || loaderType.GetConstructor(Type.EmptyTypes) == null)
            {
                Debug.LogErrorFormat("MetadataService: '{0}' is not a loader of '{1}'", loaderType.Name, metadataType.Name);
                return;
            }

            m_defaultLoaderTypes[metadataType] = loaderType;
            m_loaders.Remove(metadataType);
        }

        /// <summary>
        /// The loader of T (callers cast it to the loader class). Logs an error and returns null
        /// when no loader was set for T.
        /// </summary>
        public MetadataLoader<T> GetLoader<T>() where T : IMetaDataSerializable, new()
        {
            object cached;
            if (m_loaders.TryGetValue(typeof(T), out cached))
            {
                return (MetadataLoader<T>)cached;
            }

            Type loaderType;
            if (!m_defaultLoaderTypes.TryGetValue(typeof(T), out loaderType))
            {
                Debug.LogErrorFormat("MetadataService: no loader is set for '{0}'", typeof(T).Name);
                return null;
            }

            MetadataLoader<T> loader = (MetadataLoader<T>)Activator.CreateInstance(loaderType);
            m_loaders[typeof(T)] = loader;
            loader.Initialise();
            return loader;
        }
        #endregion
    }
}
