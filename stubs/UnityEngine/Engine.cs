// Stand-in for the Unity engine (UnityEngine): Engine, the frame runner and the object world (lifecycle messages, destroy, find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs the world the way the engine's player loop does. Not part of Unity's API: the example
    /// and the tests drive the game with it.
    /// <list type="bullet">
    /// <item>RunFrame(deltaTime): pending Start, FixedUpdate steps, Update, coroutines, animation events, LateUpdate,
    /// deferred Destroy, async operations, end-of-frame coroutines. Time moves only here.</item>
    /// <item>Reset(): tears everything down (objects, scenes, time, pending work), re-reads PlayerPrefs and
    /// reloads the scripts' statics.</item>
    /// <item>SendApplicationPause(paused): OnApplicationPause to the live MonoBehaviours.</item>
    /// </list>
    /// Exceptions thrown by scripts are logged (Debug.LogException) and the frame goes on.
    /// </summary>
    public static class Engine
    {
        internal enum Phase
        {
            Idle,
            Start,
            FixedUpdate,
            Update,
            Coroutines,
            LateUpdate,
            Destroy,
            AsyncOperations,
            EndOfFrame
        }

        private const int k_maxStartPasses = 64;
        private const int k_maxDestroyPasses = 64;
        private const BindingFlags k_messageFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Phase s_phase = Phase.Idle;

        private static float s_fixedAccumulator;
        private static bool s_inFrame;

        private static List<GameObject> s_gameObjects = new List<GameObject>();
        private static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static List<MonoBehaviour> s_pendingStarts = new List<MonoBehaviour>();
        private static List<Object> s_destroyQueue = new List<Object>();
        private static List<AsyncOperation> s_asyncOperations = new List<AsyncOperation>();
        private static bool s_gameObjectsDirty;
        private static bool s_behavioursDirty;

        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>The scripts' static fields with the values they were first loaded with (read at the first Reset).</summary>
        private static List<KeyValuePair<FieldInfo, object>> s_scriptStatics;

        #region Public API

        /// <summary>Raised at the end of Reset(); its subscribers survive the reset.</summary>
        public static event Action ResetCompleted;

        /// <summary>Runs one frame of <paramref name="deltaTime"/> unscaled seconds.</summary>
        public static void RunFrame(float deltaTime)
        {
            if (s_inFrame)
            {
                throw new InvalidOperationException("Engine.RunFrame cannot be called from inside a frame.");
            }
            if (float.IsNaN(deltaTime) || float.IsInfinity(deltaTime) || deltaTime < 0f)
            {
                throw new ArgumentOutOfRangeException("deltaTime", deltaTime, "A frame lasts zero or more seconds.");
            }

            s_inFrame = true;
            try
            {
                Time.frameCount++;
                Time.unscaledDeltaTime = deltaTime;
                // Unity caps Time.deltaTime at Time.maximumDeltaTime. Here the scaled frame length
                // is used whole, so Time.time grows by all of it, and only the fixed-step
                // accumulator in RunFixedSteps is capped.
                Time.deltaTime = deltaTime * Time.timeScale;
                Time.unscaledTime += deltaTime;
                // Unlike Unity, where realtimeSinceStartup follows the wall clock, this value
                // moves only by the deltaTime passed here, so WaitForSecondsRealtime counts the
                // seconds given to RunFrame.
                Time.realtimeSinceStartup += deltaTime;
                Time.time += Time.deltaTime;

                s_phase = Phase.Start;
                RunPendingStarts();

                s_phase = Phase.FixedUpdate;
                RunFixedSteps();

                s_phase = Phase.Start;
                RunPendingStarts();

                s_phase = Phase.Update;
                CallOnBehaviours("Update");

                s_phase = Phase.Coroutines;
                Coroutines.ResumeAfterUpdate();

                s_phase = Phase.Update;
                Animator.AdvanceAll();

                s_phase = Phase.LateUpdate;
                CallOnBehaviours("LateUpdate");

                s_phase = Phase.Destroy;
                ProcessDestroys();

                s_phase = Phase.AsyncOperations;
                ProcessAsyncOperations();

                s_phase = Phase.EndOfFrame;
                Coroutines.ResumeAtEndOfFrame();

                s_phase = Phase.Destroy;
                ProcessDestroys();
            }
            finally
            {
                s_phase = Phase.Idle;
                s_inFrame = false;
            }
        }

        /// <summary>
        /// Tears the world down: every GameObject is destroyed (OnDisable / OnDestroy are sent),
        /// coroutines, invokes, pending destroys and async operations are dropped, scenes go back
        /// to the first one, time goes back to zero, resources are forgotten, the scene and log
        /// events lose their subscribers, PlayerPrefs are read again from the file and the
        /// scripts' statics are reloaded.
        /// </summary>
        public static void Reset()
        {
            if (s_inFrame)
            {
                throw new InvalidOperationException("Engine.Reset cannot be called from inside a frame.");
            }
            foreach (GameObject gameObject in s_gameObjects.ToArray())
            {
                if (!gameObject.m_isDestroyed && gameObject.m_transform != null && gameObject.m_transform.m_parent == null)
                {
                    DestroyNow(gameObject);
                }
            }
            // Whatever the teardown itself created goes too, without messages.
            foreach (GameObject gameObject in s_gameObjects.ToArray())
            {
                MarkDestroyed(gameObject);
            }

            s_gameObjects = new List<GameObject>();
            s_behaviours = new List<MonoBehaviour>();
            s_pendingStarts = new List<MonoBehaviour>();
            s_destroyQueue = new List<Object>();
            s_asyncOperations = new List<AsyncOperation>();
            s_gameObjectsDirty = false;
            s_behavioursDirty = false;
            Coroutines.Clear();

            Time.ResetClock();
            s_fixedAccumulator = 0f;
            s_phase = Phase.Idle;

            SceneManager.ResetScenes();
            Resources.ClearCache();
            Application.ResetState();
            PlayerPrefs.Reload();
            ReloadScriptStatics();

            Action handler = ResetCompleted;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// The engine's domain reload between runs: the static fields of the MonoBehaviour classes
        /// go back to the values they were first loaded with, so what one run kept in them (a
        /// view's cached service, a lookup of its assets) is not used by the next.
        /// </summary>
        private static void ReloadScriptStatics()
        {
            if (s_scriptStatics == null)
            {
                s_scriptStatics = new List<KeyValuePair<FieldInfo, object>>();
                // Unlike a domain reload, which resets the statics of every class, this restores
                // only non-readonly, non-const fields declared on MonoBehaviour subclasses in this
                // assembly. It restores them to the same references, so a collection or object
                // held in such a field keeps whatever the last run put into it, and readonly
                // fields are not touched at all.
                foreach (Type type in typeof(MonoBehaviour).Assembly.GetTypes())
                {
                    if (!typeof(MonoBehaviour).IsAssignableFrom(type) || type.ContainsGenericParameters)
                    {
                        continue;
                    }
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsInitOnly && !field.IsLiteral)
                        {
                            s_scriptStatics.Add(new KeyValuePair<FieldInfo, object>(field, field.GetValue(null)));
                        }
                    }
                }
                return;
            }
            foreach (KeyValuePair<FieldInfo, object> entry in s_scriptStatics)
            {
                entry.Key.SetValue(null, entry.Value);
            }
        }

        /// <summary>Sends OnApplicationPause(paused) to the MonoBehaviours on active objects.</summary>
        public static void SendApplicationPause(bool paused)
        {
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (!behaviour.m_isDestroyed && behaviour.m_awoken && behaviour.m_gameObject.activeInHierarchy)
                {
                    InvokeMessage(behaviour, "OnApplicationPause", paused, typeof(bool));
                }
            }
        }

        /// <summary>
        /// What physics reports when <paramref name="other"/> enters an enabled trigger: sends
        /// OnTriggerEnter2D(other) to the MonoBehaviours on the trigger's object.
        /// </summary>
        public static void SendTriggerEnter2D(Collider2D trigger, Collider2D other)
        {
            if (trigger.enabled && trigger.m_gameObject.activeInHierarchy)
            {
                foreach (MonoBehaviour behaviour in trigger.GetComponents<MonoBehaviour>())
                {
                    // Only the trigger's own object is told. Unity also sends OnTriggerEnter2D to
                    // the other collider's object, so both sides need a call here with the
                    // colliders swapped.
                    InvokeMessage(behaviour, "OnTriggerEnter2D", other, typeof(Collider2D));
                }
            }
        }

        #endregion

        #region Messages

        /// <summary>
        /// Calls the named message on the object if its type (or a base type) declares it, at any
        /// access level; with an argument when the method takes one of that type. Returns the
        /// method's result; exceptions are logged.
        /// </summary>
        internal static object InvokeMessage(Object target, string message)
        {
            return InvokeMessage(target, message, null, null);
        }

        internal static object InvokeMessage(Object target, string message, object argument, Type argumentType)
        {
            MethodInfo method = FindMessage(target.GetType(), message, argumentType);
            if (method == null)
            {
                return null;
            }
            try
            {
                object[] arguments = method.GetParameters().Length == 0 ? null : new object[] { argument };
                return method.Invoke(target, arguments);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception, target);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception, target);
            }
            return null;
        }

        private static MethodInfo FindMessage(Type type, string message, Type argumentType)
        {
            string key = argumentType == null ? message : message + "(" + argumentType.FullName + ")";
            Dictionary<string, MethodInfo> table;
            if (!s_messageCache.TryGetValue(type, out table))
            {
                table = new Dictionary<string, MethodInfo>();
                s_messageCache[type] = table;
            }
            MethodInfo method;
            if (table.TryGetValue(key, out method))
            {
                return method;
            }

            method = null;
            for (Type current = type; current != null && current != typeof(MonoBehaviour) && current != typeof(ScriptableObject) && current != typeof(Object); current = current.BaseType)
            {
                MethodInfo withArgument = null;
                MethodInfo withoutArgument = null;
                foreach (MethodInfo candidate in current.GetMethods(k_messageFlags))
                {
                    if (candidate.Name != message || candidate.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = candidate.GetParameters();
                    if (parameters.Length == 0)
                    {
                        withoutArgument = candidate;
                    }
                    else if (parameters.Length == 1 && argumentType != null && parameters[0].ParameterType.IsAssignableFrom(argumentType))
                    {
                        withArgument = candidate;
                    }
                }
                method = withArgument ?? withoutArgument;
                if (method != null)
                {
                    break;
                }
            }
            table[key] = method;
            return method;
        }

        private static void SendAwake(MonoBehaviour behaviour)
        {
            behaviour.m_awoken = true;
            InvokeMessage(behaviour, "Awake");
        }

        private static void SendOnEnable(MonoBehaviour behaviour)
        {
            behaviour.m_onEnableSent = true;
            InvokeMessage(behaviour, "OnEnable");
            QueueStart(behaviour);
        }

        private static void SendOnDisable(MonoBehaviour behaviour)
        {
            behaviour.m_onEnableSent = false;
            InvokeMessage(behaviour, "OnDisable");
        }

        private static void QueueStart(MonoBehaviour behaviour)
        {
            if (!behaviour.m_started && !behaviour.m_startQueued)
            {
                behaviour.m_startQueued = true;
                s_pendingStarts.Add(behaviour);
            }
        }

        /// <summary>Awake (first time) and OnEnable (when enabled) for a behaviour on an active object.</summary>
        private static void Activate(MonoBehaviour behaviour)
        {
            if (behaviour.m_isDestroyed || !behaviour.m_gameObject.activeInHierarchy)
            {
                return;
            }
            if (!behaviour.m_awoken)
            {
                SendAwake(behaviour);
            }
            if (behaviour.m_isDestroyed || !behaviour.m_gameObject.activeInHierarchy)
            {
                return;
            }
            if (behaviour.enabled && !behaviour.m_onEnableSent)
            {
                SendOnEnable(behaviour);
            }
        }

        #endregion

        #region Object world

        internal static void RegisterGameObject(GameObject gameObject, SceneData scene)
        {
            gameObject.m_scene = scene ?? SceneManager.ActiveSceneData;
            s_gameObjects.Add(gameObject);
        }

        /// <summary>Registers a cloned hierarchy (its objects and behaviours) in a scene.</summary>
        internal static void RegisterTree(GameObject root, SceneData scene)
        {
            var all = new List<GameObject>();
            CollectSubtree(root, all);
            foreach (GameObject gameObject in all)
            {
                RegisterGameObject(gameObject, scene);
                foreach (Component component in gameObject.m_components)
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null)
                    {
                        s_behaviours.Add(behaviour);
                    }
                }
            }
        }

        internal static void AttachComponent(GameObject gameObject, Component component)
        {
            component.m_gameObject = gameObject;
            gameObject.m_components.Add(component);
            Transform transform = component as Transform;
            if (transform != null)
            {
                gameObject.m_transform = transform;
            }
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                s_behaviours.Add(behaviour);
            }
        }

        internal static Component AddComponent(GameObject gameObject, Type componentType)
        {
            if (gameObject.m_isDestroyed)
            {
                throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            }
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogErrorFormat("AddComponent asking for invalid type '{0}'", componentType);
                return null;
            }
            if (componentType.IsAbstract || componentType.IsInterface || componentType.ContainsGenericParameters)
            {
                Debug.LogErrorFormat("Cannot add component of type '{0}' to '{1}': the class is abstract.", componentType.Name, gameObject.name);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(gameObject.m_transform))
                {
                    return gameObject.m_transform;
                }
                return ReplaceTransform(gameObject, componentType);
            }

            foreach (RequireComponent requirement in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type of each RequireComponent is added. Unity's attribute can
                // name up to three types and adds every one of them.
                AddRequired(gameObject, requirement.m_Type0);
            }

            // Nothing here checks DisallowMultipleComponent. Unity refuses a second component of
            // such a type, while this method adds it again.
            Component component;
            try
            {
                component = (Component)Activator.CreateInstance(componentType, true);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception);
                return null;
            }
            Cloner.FillSerializedDefaults(component);
            AttachComponent(gameObject, component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                Activate(behaviour);
            }
            return component;
        }

        private static void AddRequired(GameObject gameObject, Type required)
        {
            if (required == null || gameObject.FirstComponentOf(required) != null)
            {
                return;
            }
            if (required.IsAbstract || required.IsInterface)
            {
                // The engine cannot add an abstract requirement (e.g. Collider) either.
                return;
            }
            AddComponent(gameObject, required);
        }

        /// <summary>Swaps the GameObject's Transform for a RectTransform, keeping pose, parent and children.</summary>
        private static Component ReplaceTransform(GameObject gameObject, Type transformType)
        {
            Transform old = gameObject.m_transform;
            var replacement = (Transform)Activator.CreateInstance(transformType, true);
            replacement.CopyPoseFrom(old);
            replacement.m_gameObject = gameObject;
            replacement.m_parent = old.m_parent;
            if (old.m_parent != null)
            {
                int index = old.m_parent.m_children.IndexOf(old);
                old.m_parent.m_children[index] = replacement;
            }
            replacement.m_children = old.m_children;
            foreach (Transform child in replacement.m_children)
            {
                child.m_parent = replacement;
            }
            old.m_children = new List<Transform>();
            old.m_parent = null;
            int componentIndex = gameObject.m_components.IndexOf(old);
            gameObject.m_components[componentIndex] = replacement;
            gameObject.m_transform = replacement;
            old.m_isDestroyed = true;
            return replacement;
        }

        /// <summary>
        /// The object (and its children) changed between active and inactive in the hierarchy:
        /// Awake/OnEnable or OnDisable for their behaviours; deactivation stops their coroutines.
        /// </summary>
        internal static void HierarchyActivationChanged(GameObject root, bool nowActive)
        {
            var affected = new List<GameObject>();
            CollectActiveSelfSubtree(root, affected);
            if (nowActive)
            {
                foreach (GameObject gameObject in affected)
                {
                    foreach (Component component in gameObject.m_components.ToArray())
                    {
                        MonoBehaviour behaviour = component as MonoBehaviour;
                        if (behaviour != null)
                        {
                            Activate(behaviour);
                        }
                    }
                }
            }
            else
            {
                foreach (GameObject gameObject in affected)
                {
                    if (gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Component component in gameObject.m_components.ToArray())
                    {
                        MonoBehaviour behaviour = component as MonoBehaviour;
                        if (behaviour == null)
                        {
                            continue;
                        }
                        if (behaviour.m_onEnableSent)
                        {
                            SendOnDisable(behaviour);
                        }
                        Coroutines.StopAll(behaviour);
                    }
                }
            }
        }

        internal static void BehaviourEnabledChanged(Behaviour target)
        {
            MonoBehaviour behaviour = target as MonoBehaviour;
            if (behaviour == null || behaviour.m_isDestroyed || behaviour.m_gameObject == null || !behaviour.m_gameObject.activeInHierarchy)
            {
                return;
            }
            if (behaviour.enabled)
            {
                Activate(behaviour);
            }
            else if (behaviour.m_onEnableSent)
            {
                SendOnDisable(behaviour);
            }
        }

        internal static void SetSceneRecursive(GameObject gameObject, SceneData scene)
        {
            if (scene == null)
            {
                return;
            }
            var all = new List<GameObject>();
            CollectSubtree(gameObject, all);
            foreach (GameObject each in all)
            {
                each.m_scene = scene;
            }
        }

        internal static void KeepOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject;
            if ((object)gameObject == null && target is Component)
            {
                gameObject = ((Component)target).m_gameObject;
            }
            if ((object)gameObject == null || gameObject.m_isDestroyed)
            {
                return;
            }
            if (gameObject.m_transform.m_parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SetSceneRecursive(gameObject, SceneManager.DontDestroyOnLoadScene);
        }

        internal static int RootSiblingIndex(GameObject gameObject)
        {
            int index = 0;
            foreach (GameObject each in s_gameObjects)
            {
                if (each == gameObject)
                {
                    return index;
                }
                if (!each.m_isDestroyed && each.m_transform.m_parent == null && each.m_scene == gameObject.m_scene)
                {
                    index++;
                }
            }
            return index;
        }

        /// <summary>The live root objects of a scene, in creation order.</summary>
        internal static GameObject[] RootsOf(SceneData scene)
        {
            var roots = new List<GameObject>();
            foreach (GameObject gameObject in s_gameObjects)
            {
                if (!gameObject.m_isDestroyed && gameObject.m_scene == scene && gameObject.m_transform.m_parent == null)
                {
                    roots.Add(gameObject);
                }
            }
            return roots.ToArray();
        }

        private static void CollectSubtree(GameObject gameObject, List<GameObject> results)
        {
            results.Add(gameObject);
            foreach (Transform child in gameObject.m_transform.m_children)
            {
                CollectSubtree(child.m_gameObject, results);
            }
        }

        private static void CollectActiveSelfSubtree(GameObject gameObject, List<GameObject> results)
        {
            results.Add(gameObject);
            foreach (Transform child in gameObject.m_transform.m_children.ToArray())
            {
                if (child.m_gameObject.m_activeSelf)
                {
                    CollectActiveSelfSubtree(child.m_gameObject, results);
                }
            }
        }

        #endregion

        #region Find

        internal static Object FindObjectOfType(Type type)
        {
            foreach (GameObject gameObject in s_gameObjects.ToArray())
            {
                if (gameObject.m_isDestroyed || !gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(gameObject))
                {
                    return gameObject;
                }
                Component found = gameObject.FirstComponentOf(type);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject gameObject in s_gameObjects.ToArray())
            {
                if (gameObject.m_isDestroyed || !gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(gameObject))
                {
                    found.Add(gameObject);
                    continue;
                }
                foreach (Component component in gameObject.m_components)
                {
                    if (type.IsInstanceOfType(component) && !component.m_isDestroyed)
                    {
                        found.Add(component);
                    }
                }
            }
            Object[] results = typeof(Object).IsAssignableFrom(type) ? (Object[])Array.CreateInstance(type, found.Count) : new Object[found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                results[i] = found[i];
            }
            return results;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject gameObject in s_gameObjects)
                {
                    if (!gameObject.m_isDestroyed && gameObject.name == name && gameObject.activeInHierarchy)
                    {
                        return gameObject;
                    }
                }
                return null;
            }

            bool fromRoot = name.StartsWith("/", StringComparison.Ordinal);
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject gameObject in s_gameObjects)
            {
                if (gameObject.m_isDestroyed || gameObject.name != parts[0] || !gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (fromRoot && gameObject.m_transform.m_parent != null)
                {
                    continue;
                }
                Transform found = gameObject.m_transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                if (found != null && found.m_gameObject.activeInHierarchy)
                {
                    return found.m_gameObject;
                }
            }
            return null;
        }

        #endregion

        #region Destroy

        internal static void ScheduleDestroy(Object target)
        {
            if ((object)target == null || target.m_isDestroyed)
            {
                return;
            }
            if (!s_destroyQueue.Contains(target))
            {
                s_destroyQueue.Add(target);
            }
        }

        internal static void DestroyNow(Object target)
        {
            if ((object)target == null || target.m_isDestroyed)
            {
                return;
            }
            GameObject gameObject = target as GameObject;
            if ((object)gameObject != null)
            {
                DestroyGameObject(gameObject);
                return;
            }
            Transform transform = target as Transform;
            if ((object)transform != null && transform.m_gameObject != null && transform.m_gameObject.m_transform == transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            Component component = target as Component;
            if ((object)component != null)
            {
                DestroyComponent(component);
                return;
            }
            target.m_isDestroyed = true;
        }

        private static void DestroyGameObject(GameObject root)
        {
            if (root.m_destroying)
            {
                return;
            }
            var all = new List<GameObject>();
            CollectSubtree(root, all);
            foreach (GameObject gameObject in all)
            {
                gameObject.m_destroying = true;
            }

            foreach (GameObject gameObject in all)
            {
                foreach (Component component in gameObject.m_components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null && !behaviour.m_isDestroyed && behaviour.m_onEnableSent)
                    {
                        SendOnDisable(behaviour);
                    }
                }
            }
            foreach (GameObject gameObject in all)
            {
                foreach (Component component in gameObject.m_components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null)
                    {
                        Coroutines.StopAll(behaviour);
                    }
                }
            }
            foreach (GameObject gameObject in all)
            {
                foreach (Component component in gameObject.m_components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null && !behaviour.m_isDestroyed && behaviour.m_awoken)
                    {
                        InvokeMessage(behaviour, "OnDestroy");
                        Coroutines.StopAll(behaviour);
                    }
                }
            }

            Transform parent = root.m_transform.m_parent;
            if (parent != null)
            {
                parent.m_children.Remove(root.m_transform);
                root.m_transform.m_parent = null;
            }
            foreach (GameObject gameObject in all)
            {
                MarkDestroyed(gameObject);
            }
        }

        private static void MarkDestroyed(GameObject gameObject)
        {
            gameObject.m_isDestroyed = true;
            gameObject.m_destroying = true;
            foreach (Component component in gameObject.m_components)
            {
                component.m_isDestroyed = true;
            }
            s_gameObjectsDirty = true;
            s_behavioursDirty = true;
        }

        private static void DestroyComponent(Component component)
        {
            GameObject gameObject = component.m_gameObject;
            if (gameObject != null && gameObject.m_destroying)
            {
                return;
            }
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                if (behaviour.m_onEnableSent)
                {
                    SendOnDisable(behaviour);
                }
                Coroutines.StopAll(behaviour);
                if (behaviour.m_awoken && !behaviour.m_isDestroyed)
                {
                    InvokeMessage(behaviour, "OnDestroy");
                    Coroutines.StopAll(behaviour);
                }
                s_behavioursDirty = true;
            }
            if (gameObject != null)
            {
                gameObject.m_components.Remove(component);
            }
            component.m_isDestroyed = true;
        }

        private static void ProcessDestroys()
        {
            for (int pass = 0; pass < k_maxDestroyPasses; pass++)
            {
                var batch = new List<Object>(s_destroyQueue);
                s_destroyQueue.Clear();
                if (batch.Count == 0)
                {
                    break;
                }
                foreach (Object target in batch)
                {
                    DestroyNow(target);
                }
            }
            if (s_gameObjectsDirty)
            {
                s_gameObjects.RemoveAll(g => g.m_isDestroyed);
                s_gameObjectsDirty = false;
            }
            if (s_behavioursDirty)
            {
                s_behaviours.RemoveAll(b => b.m_isDestroyed);
                s_behavioursDirty = false;
            }
        }

        #endregion

        #region Frame

        internal static void TrackAsyncOperation(AsyncOperation operation)
        {
            s_asyncOperations.Add(operation);
        }

        private static void RunPendingStarts()
        {
            for (int pass = 0; pass < k_maxStartPasses && s_pendingStarts.Count > 0; pass++)
            {
                MonoBehaviour[] batch = s_pendingStarts.ToArray();
                s_pendingStarts.Clear();
                foreach (MonoBehaviour behaviour in batch)
                {
                    behaviour.m_startQueued = false;
                    if (behaviour.m_isDestroyed || behaviour.m_started || !behaviour.enabled || !behaviour.m_gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    behaviour.m_started = true;
                    IEnumerator routine = InvokeMessage(behaviour, "Start") as IEnumerator;
                    if (routine != null && !behaviour.m_isDestroyed && behaviour.m_gameObject.activeInHierarchy)
                    {
                        Coroutines.Start(behaviour, routine);
                    }
                }
            }
        }

        private static void RunFixedSteps()
        {
            s_fixedAccumulator += Time.deltaTime;
            if (s_fixedAccumulator > Time.maximumDeltaTime)
            {
                s_fixedAccumulator = Time.maximumDeltaTime;
            }
            float frameDelta = Time.deltaTime;
            float step = Time.fixedDeltaTime;
            while (s_fixedAccumulator >= step - 1e-6f)
            {
                s_fixedAccumulator -= step;
                // Unity also makes Time.time return Time.fixedTime inside FixedUpdate. This stub
                // swaps only deltaTime, so FixedUpdate code that reads Time.time sees the frame's
                // time at every step.
                Time.deltaTime = step;
                CallOnBehaviours("FixedUpdate");
                Time.deltaTime = frameDelta;
            }
        }

        private static void CallOnBehaviours(string message)
        {
            // Behaviours are called in the order they were added to s_behaviours. Unity orders
            // them by script execution order, including DefaultExecutionOrder, which this loop
            // does not consult.
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (behaviour.m_isDestroyed || !behaviour.m_started || !behaviour.enabled || !behaviour.m_gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (FindMessage(behaviour.GetType(), message, null) != null)
                {
                    InvokeMessage(behaviour, message);
                }
            }
        }

        private static void ProcessAsyncOperations()
        {
            if (s_asyncOperations.Count == 0)
            {
                return;
            }
            foreach (AsyncOperation operation in s_asyncOperations.ToArray())
            {
                if (operation.isDone || operation.m_createdFrame >= Time.frameCount)
                {
                    continue;
                }
                bool done = true;
                if (operation.m_advance != null)
                {
                    try
                    {
                        done = operation.m_advance(operation);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
                if (done)
                {
                    operation.Complete();
                }
            }
            s_asyncOperations.RemoveAll(o => o.isDone);
        }

        internal static void SendApplicationQuit()
        {
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (!behaviour.m_isDestroyed && behaviour.m_awoken && behaviour.m_gameObject.activeInHierarchy)
                {
                    InvokeMessage(behaviour, "OnApplicationQuit");
                }
            }
        }

        #endregion
    }

    /// <summary>Raised when a destroyed object is used.</summary>
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }
}
