// Stand-in for DOTween (DG.Tweening): the static DOTween entry point and the component that ticks every tween.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Creates tweens and sequences and keeps the live root tweens. They advance on scaled frame
    /// time (Time.deltaTime) in the Update of a hidden DontDestroyOnLoad object, which is created
    /// again when missing (Engine.Reset destroys it; the tweens of the old world are dropped then).
    /// A tween first advances in the frame after the one that created it.
    /// </summary>
    public static class DOTween
    {
        private static readonly List<Tween> s_tweens = new List<Tween>();
        private static DOTweenComponent s_runner;

        #region Creation

        public static Sequence Sequence()
        {
            return Register(new Sequence());
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Register(new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, LerpFloat));
        }

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Register(new TweenerCore<int, int, NoOptions>(getter, setter, endValue, duration, LerpInt));
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Register(new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, LerpVector3));
        }

        #endregion

        #region Value blending

        internal static float LerpFloat(float start, float end, float factor)
        {
            return start + (end - start) * factor;
        }

        internal static int LerpInt(int start, int end, float factor)
        {
            return (int)Math.Round(start + (end - start) * (double)factor);
        }

        internal static Vector3 LerpVector3(Vector3 start, Vector3 end, float factor)
        {
            return new Vector3(
                start.x + (end.x - start.x) * factor,
                start.y + (end.y - start.y) * factor,
                start.z + (end.z - start.z) * factor);
        }

        internal static Color LerpColor(Color start, Color end, float factor)
        {
            return new Color(
                start.r + (end.r - start.r) * factor,
                start.g + (end.g - start.g) * factor,
                start.b + (end.b - start.b) * factor,
                start.a + (end.a - start.a) * factor);
        }

        #endregion

        #region Ticking

        /// <summary>Puts the new tween on the runner's list; it starts on the next frame.</summary>
        internal static T Register<T>(T tween) where T : Tween
        {
            EnsureRunner();
            tween.m_creationFrame = Time.frameCount;
            s_tweens.Add(tween);
            return tween;
        }

        private static void EnsureRunner()
        {
            if (s_runner != null)
            {
                return;
            }

            // No runner: first use, or the world was torn down with the old tweens in it.
            DropAll();

            var runnerObject = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(runnerObject);
            s_runner = runnerObject.AddComponent<DOTweenComponent>();
        }

        private static void DropAll()
        {
            for (int i = 0; i < s_tweens.Count; i++)
            {
                s_tweens[i].KillQuietly();
            }
            s_tweens.Clear();
        }

        internal static void OnRunnerDestroyed(DOTweenComponent runner)
        {
            if (ReferenceEquals(runner, s_runner))
            {
                DropAll();
                s_runner = null;
            }
        }

        /// <summary>Advances every playing root tween by one frame.</summary>
        internal static void UpdateAll(float deltaTime)
        {
            int frame = Time.frameCount;
            Tween[] tweens = s_tweens.ToArray();
            for (int i = 0; i < tweens.Length; i++)
            {
                Tween tween = tweens[i];
                if (!tween.m_active || tween.m_parent != null || !tween.m_playing || tween.m_complete)
                {
                    continue;
                }
                if (tween.m_creationFrame == frame)
                {
                    continue;
                }

                try
                {
                    tween.RootUpdate(deltaTime);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    tween.KillQuietly();
                }
            }
            s_tweens.RemoveAll(t => !t.m_active || t.m_parent != null);
        }

        #endregion
    }

    /// <summary>The hidden object's component: its Update ticks all tweens.</summary>
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            DOTween.UpdateAll(Time.deltaTime);
        }

        private void OnDestroy()
        {
            DOTween.OnRunnerDestroyed(this);
        }
    }
}
