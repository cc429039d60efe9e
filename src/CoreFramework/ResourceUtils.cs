/*
 * Helpers that load an asset from Resources by path and clone GameObjects, optionally under a
 * parent transform. The LoadAndInstantiate overloads chain Load<GameObject> into
 * InstantiateGameObject, so whatever Load returns for the path is passed straight to
 * Object.Instantiate.
 */
using UnityEngine;

namespace CoreFramework
{
	public static class ResourceUtils
	{
        private const float k_loadCheckWarningTime = 8f;

		public static GameObject LoadAndInstantiateGameObject(string path)
		{
			GameObject loadedObject = Load<GameObject>(path);
			return InstantiateGameObject(loadedObject);
		}

		public static GameObject LoadAndInstantiateGameObject(string path, Transform parent)
		{
			GameObject loadedObject = Load<GameObject>(path);
			return InstantiateGameObject(loadedObject, parent);
		}

		/// <summary>
		/// Resources.Load yields null when nothing of type T exists at the path.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
            T resource = Resources.Load<T>(path);
			return resource;
		}

		public static GameObject InstantiateGameObject(GameObject gameObject)
		{
			GameObject instancedObject = Object.Instantiate(gameObject);
			return instancedObject;
		}

		public static GameObject InstantiateGameObject(GameObject gameObject, Transform parent)
		{
			GameObject instancedObject = Object.Instantiate(gameObject, parent);
			return instancedObject;
		}
	}
}
