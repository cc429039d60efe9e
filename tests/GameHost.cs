using System;
using System.Collections.Generic;
using System.IO;

using CoreFramework;
using Goth;
using UnityEngine;
using Xunit;

namespace Goth.Tests
{
    /// <summary>
    /// Boots the game the way the example does (GothGlobalDirector on a GameObject, frames through
    /// the engine stand-in) on a save folder of its own, and records what the game logs.
    /// </summary>
    public sealed class GameHost
    {
        public const float k_frameTime = 1f / 30f;
        private const int k_maxBootFrames = 900;

        public readonly string m_saveFolder;
        public readonly List<string> m_errors = new List<string>();
        public readonly List<string> m_warnings = new List<string>();

        private readonly Type m_directorType;

        private GameHost(string saveFolder, Type directorType)
        {
            m_saveFolder = saveFolder;
            m_directorType = directorType;
        }

        /// <summary>Boots on a fresh, empty save folder.</summary>
        public static GameHost Boot()
        {
            return Boot<GothGlobalDirector>();
        }

        /// <summary>Boots with the given global director (the first scene's) on a fresh, empty save folder.</summary>
        public static GameHost Boot<TDirector>() where TDirector : GlobalDirector
        {
            string folder = Path.Combine(Path.GetTempPath(), "GothTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            GameHost host = new GameHost(folder, typeof(TDirector));
            host.BootOnFolder();
            return host;
        }

        /// <summary>Quits the game (it saves), tears the world down and boots again on the same folder.</summary>
        public void Restart()
        {
            Application.Quit();
            BootOnFolder();
        }

        public static T Service<T>() where T : Service
        {
            return GlobalDirector.Service<T>();
        }

        /// <summary>
        /// Does a scene's part: each time the named scene becomes active (the engine has made it
        /// and the old one is gone, before the game looks for its directors), <paramref name="place"/>
        /// puts in it the objects the scene holds. A restart forgets it.
        /// </summary>
        public static void OnSceneLoad(string sceneName, Action place)
        {
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged += (previous, next) =>
            {
                if (next.name == sceneName)
                {
                    place();
                }
            };
        }

        /// <summary>
        /// Adds a scene object's component with the serialised field values the scene gives it
        /// (the engine's deserialisation), by field name, before its Awake: the object is
        /// inactive while it is filled.
        /// </summary>
        public static T AddSceneComponent<T>(GameObject gameObject, params (string field, object value)[] fields) where T : Component
        {
            bool active = gameObject.activeSelf;
            gameObject.SetActive(false);
            T component = gameObject.AddComponent<T>();
            foreach ((string field, object value) in fields)
            {
                System.Reflection.FieldInfo info = null;
                for (Type type = typeof(T); info == null && type != null; type = type.BaseType)
                {
                    info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                }
                Assert.True(info != null && (info.IsPublic || info.IsDefined(typeof(SerializeField), false)), typeof(T).Name + " has no serialised field " + field);
                info.SetValue(component, value);
            }
            gameObject.SetActive(active);
            return component;
        }

        /// <summary>Taps the button at the path under the view, as the engine's event system does.</summary>
        public static void Press(Component view, string path)
        {
            Transform button = path.Length == 0 ? view.transform : view.transform.Find(path);
            Assert.NotNull(button);
            button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }

        /// <summary>
        /// Switches scenes through the game's scene service, as the game's own calls do, and runs
        /// frames until the new scene is active, the switch is over and the transition is hidden.
        /// </summary>
        public void SwitchTo(string sceneName, bool allowSameScene = false)
        {
            GothSceneService scenes = (GothSceneService)Service<SceneService>();
            scenes.SwitchToScene(sceneName, null, allowSameScene);
            Assert.True(RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == sceneName
                && scenes.CurrentState == SceneService.State.Idle && !scenes.IsTransitioning()));
        }

        /// <summary>The device's back key, down for one frame.</summary>
        public void PressBack()
        {
            Input.SetKey(KeyCode.Escape, true);
            Frames(1);
            Input.SetKey(KeyCode.Escape, false);
        }

        /// <summary>Taps through the character dialog's lines while they come.</summary>
        public void TapThroughCharacterDialogs()
        {
            CharacterDialog line = null;
            while (RunUntil(() => (line = UnityEngine.Object.FindObjectOfType<CharacterDialog>()) != null, 300))
            {
                Frames(30);
                Press(line, "Panel");
                Frames(5);
            }
        }

        /// <summary>Where on the screen a point of the rect (on a screen-space canvas) is, so a tap lands on it.</summary>
        public static Vector2 ScreenPoint(RectTransform rect, Vector2 localPoint)
        {
            Vector3 onCanvas = rect.GetComponentInParent<Canvas>().rootCanvas.transform.InverseTransformPoint(rect.TransformPoint(localPoint));
            return new Vector2(onCanvas.x + Screen.width * 0.5f, onCanvas.y + Screen.height * 0.5f);
        }

        /// <summary>Runs frames of <paramref name="frameTime"/> seconds each.</summary>
        public void Frames(int count, float frameTime = k_frameTime)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.RunFrame(frameTime);
            }
        }

        /// <summary>Runs frames until the condition holds; false if it never did.</summary>
        public bool RunUntil(Func<bool> condition, int maxFrames = 600, float frameTime = k_frameTime)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                Engine.RunFrame(frameTime);
            }
            return condition();
        }

        private void BootOnFolder()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_saveFolder);
            Engine.Reset();
            m_errors.Clear();
            m_warnings.Clear();
            Application.logMessageReceived += OnLog;

            new GameObject(m_directorType.Name).AddComponent(m_directorType);
            if (!RunUntil(GlobalDirector.IsGlobalDirectorReady, k_maxBootFrames))
            {
                throw new InvalidOperationException(m_directorType.Name + " did not initialise: " + string.Join("\n", m_errors));
            }
            // Lets the publisher's SDK answer and the first saves go out.
            Frames(10);
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Warning)
            {
                m_warnings.Add(condition);
            }
            else if (type != LogType.Log)
            {
                m_errors.Add(condition);
            }
        }
    }
}
