// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager, Scene and LoadSceneMode.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>How a scene load treats the scenes already loaded.</summary>
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>The engine's record of one loaded scene.</summary>
    internal sealed class SceneData
    {
        internal int m_handle;
        internal string m_name;
        internal int m_buildIndex;
        internal bool m_isLoaded;
    }

    /// <summary>A handle to a scene; invalid once the scene is unloaded.</summary>
    public struct Scene : IEquatable<Scene>
    {
        private readonly int m_handle;

        internal Scene(int handle)
        {
            m_handle = handle;
        }

        public int handle
        {
            get { return m_handle; }
        }

        public string name
        {
            get
            {
                SceneData data = SceneManager.DataOf(m_handle);
                return data != null ? data.m_name : null;
            }
        }

        public bool isLoaded
        {
            get
            {
                SceneData data = SceneManager.DataOf(m_handle);
                return data != null && data.m_isLoaded;
            }
        }

        public bool Equals(Scene other)
        {
            return m_handle == other.m_handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && Equals((Scene)other);
        }

        public override int GetHashCode()
        {
            return m_handle;
        }
    }

    /// <summary>
    /// Scenes are the engine's and not part of the project, so a scene here is a name and the
    /// objects created in it. Loading one (by name or build index) completes on a later frame:
    /// in Single mode the root objects of the loaded scenes that are not kept by
    /// DontDestroyOnLoad are destroyed and the new, empty scene becomes active. The game starts
    /// in the first build scene.
    /// </summary>
    public static class SceneManager
    {
        /// <summary>The scenes of the build, in build-index order.</summary>
        internal static readonly string[] k_buildScenes = { "Splash", "Landing", "LevelSelect", "Hotel", "Level" };

        private const string k_dontDestroyOnLoadName = "DontDestroyOnLoad";

        private static Dictionary<int, SceneData> s_scenes;
        private static List<SceneData> s_loaded;
        private static SceneData s_active;
        private static SceneData s_dontDestroyOnLoad;
        private static int s_nextHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene()
        {
            EnsureInitialised();
            return new Scene(s_active.m_handle);
        }

        /// <summary>The loaded scene with this name (an invalid scene when none).</summary>
        public static Scene GetSceneByName(string name)
        {
            EnsureInitialised();
            foreach (SceneData data in s_loaded)
            {
                if (string.Equals(data.m_name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return new Scene(data.m_handle);
                }
            }
            return default(Scene);
        }

        /// <summary>The loaded scene with this build index (an invalid scene when none).</summary>
        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            EnsureInitialised();
            foreach (SceneData data in s_loaded)
            {
                if (data.m_buildIndex == buildIndex)
                {
                    return new Scene(data.m_handle);
                }
            }
            return default(Scene);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        /// <summary>Loads on a later frame; null (and an error) for a scene not in the build.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            int buildIndex = BuildIndexOf(sceneName);
            if (buildIndex < 0)
            {
                Debug.LogErrorFormat("Scene '{0}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.", sceneName);
                return null;
            }
            return StartLoad(buildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= k_buildScenes.Length)
            {
                Debug.LogErrorFormat("Scene with build index {0} couldn't be loaded because it has not been added to the build settings.", sceneBuildIndex);
                return null;
            }
            return StartLoad(sceneBuildIndex, mode);
        }

        /// <summary>Unloads a loaded scene on a later frame, destroying its objects.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            EnsureInitialised();
            SceneData data = DataOf(scene.handle);
            if (data == null || !data.m_isLoaded || data == s_dontDestroyOnLoad)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            if (s_loaded.Count <= 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + data.m_name + ", is not supported.");
                return null;
            }
            var operation = new AsyncOperation();
            operation.m_advance = op =>
            {
                Unload(data);
                return true;
            };
            Engine.TrackAsyncOperation(operation);
            return operation;
        }

        #region Engine side

        internal static SceneData ActiveSceneData
        {
            get
            {
                EnsureInitialised();
                return s_active;
            }
        }

        internal static SceneData DontDestroyOnLoadScene
        {
            get
            {
                EnsureInitialised();
                return s_dontDestroyOnLoad;
            }
        }

        internal static SceneData DataOf(int handle)
        {
            EnsureInitialised();
            SceneData data;
            return handle != 0 && s_scenes.TryGetValue(handle, out data) ? data : null;
        }

        /// <summary>Back to the first build scene, with no subscribers on the scene events.</summary>
        internal static void ResetScenes()
        {
            s_scenes = null;
            sceneLoaded = null;
            activeSceneChanged = null;
            EnsureInitialised();
        }

        private static void EnsureInitialised()
        {
            if (s_scenes != null)
            {
                return;
            }
            s_scenes = new Dictionary<int, SceneData>();
            s_loaded = new List<SceneData>();
            s_dontDestroyOnLoad = NewScene(k_dontDestroyOnLoadName, -1);
            s_dontDestroyOnLoad.m_isLoaded = true;
            s_active = NewScene(k_buildScenes[0], 0);
            s_active.m_isLoaded = true;
            s_loaded.Add(s_active);
        }

        private static SceneData NewScene(string name, int buildIndex)
        {
            var data = new SceneData { m_handle = ++s_nextHandle, m_name = name, m_buildIndex = buildIndex };
            s_scenes[data.m_handle] = data;
            return data;
        }

        private static int BuildIndexOf(string sceneName)
        {
            if (sceneName == null)
            {
                return -1;
            }
            string name = sceneName;
            int slash = name.LastIndexOf('/');
            if (slash >= 0)
            {
                name = name.Substring(slash + 1);
            }
            if (name.EndsWith(".unity", StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - ".unity".Length);
            }
            for (int i = 0; i < k_buildScenes.Length; i++)
            {
                if (string.Equals(k_buildScenes[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The load reaches progress 0.9 on the first frame after the call and switches scenes at
        /// the end of that frame, or of the first frame after allowSceneActivation becomes true.
        /// </summary>
        private static AsyncOperation StartLoad(int buildIndex, LoadSceneMode mode)
        {
            EnsureInitialised();
            var operation = new AsyncOperation();
            operation.m_advance = op =>
            {
                op.progress = 0.9f;
                if (!op.allowSceneActivation)
                {
                    return false;
                }
                Activate(buildIndex, mode);
                return true;
            };
            Engine.TrackAsyncOperation(operation);
            return operation;
        }

        private static void Activate(int buildIndex, LoadSceneMode mode)
        {
            SceneData scene = NewScene(k_buildScenes[buildIndex], buildIndex);
            if (mode == LoadSceneMode.Single)
            {
                Scene previous = new Scene(s_active.m_handle);
                SceneData[] old = s_loaded.ToArray();
                foreach (SceneData data in old)
                {
                    Close(data);
                }
                scene.m_isLoaded = true;
                s_loaded.Add(scene);
                s_active = scene;
                RaiseActiveSceneChanged(previous, new Scene(scene.m_handle));
                RaiseSceneLoaded(new Scene(scene.m_handle), mode);
                foreach (SceneData data in old)
                {
                    s_scenes.Remove(data.m_handle);
                }
            }
            else
            {
                scene.m_isLoaded = true;
                s_loaded.Add(scene);
                RaiseSceneLoaded(new Scene(scene.m_handle), mode);
            }
        }

        /// <summary>Unloads one scene of several; the active role passes to the first one left.</summary>
        private static void Unload(SceneData data)
        {
            if (!data.m_isLoaded)
            {
                return;
            }
            Close(data);
            if (s_active == data && s_loaded.Count > 0)
            {
                s_active = s_loaded[0];
                RaiseActiveSceneChanged(new Scene(data.m_handle), new Scene(s_active.m_handle));
            }
            s_scenes.Remove(data.m_handle);
        }

        /// <summary>Destroys the scene's root objects and marks it unloaded.</summary>
        private static void Close(SceneData data)
        {
            foreach (GameObject root in Engine.RootsOf(data))
            {
                Engine.DestroyNow(root);
            }
            data.m_isLoaded = false;
            s_loaded.Remove(data);
        }

        private static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            RaiseEach(sceneLoaded, each => ((UnityAction<Scene, LoadSceneMode>)each)(scene, mode));
        }

        private static void RaiseActiveSceneChanged(Scene previous, Scene next)
        {
            RaiseEach(activeSceneChanged, each => ((UnityAction<Scene, Scene>)each)(previous, next));
        }

        /// <summary>Calls each subscriber in turn; one that throws is logged and the rest still run.</summary>
        private static void RaiseEach(Delegate handler, Action<Delegate> call)
        {
            if (handler == null)
            {
                return;
            }
            foreach (Delegate each in handler.GetInvocationList())
            {
                try
                {
                    call(each);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        #endregion
    }
}
