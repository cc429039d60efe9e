// Stand-in for DOTween (DG.Tweening): the settings, control and shortcut extension methods.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Chained settings; each returns the same tween.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            return Apply(t, false, tween => tween.m_ease = ease);
        }

        /// <summary>Time before the tween starts; in a sequence it is part of the tween's span.</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            return Apply(t, true, tween => tween.m_delay = delay > 0f ? delay : 0f);
        }

        /// <summary>-1 loops for ever (not inside a sequence).</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return Apply(t, true, tween => tween.m_loops = loops == 0 ? 1 : (loops < -1 ? -1 : loops));
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            return Apply(t.SetLoops(loops), true, tween => tween.m_loopType = loopType);
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            return Apply(t, false, tween => tween.m_onStart = action);
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            return Apply(t, false, tween => tween.m_onUpdate = action);
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            return Apply(t, false, tween => tween.m_onStepComplete = action);
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            return Apply(t, false, tween => tween.m_onComplete = action);
        }

        /// <summary>Applies a setting to the tween (when rootOnly, only outside a sequence) and returns it.</summary>
        private static T Apply<T>(T t, bool rootOnly, System.Action<T> setting) where T : Tween
        {
            if (t != null && (!rootOnly || t.m_parent == null))
            {
                setting(t);
            }
            return t;
        }
    }

    /// <summary>Control of a running tween.</summary>
    public static class TweenExtensions
    {
        /// <summary>Resumes a paused tween (tweens play by themselves when created).</summary>
        public static T Play<T>(this T t) where T : Tween
        {
            return SetPlaying(t, true);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            return SetPlaying(t, false);
        }

        /// <summary>Plays or pauses a live tween outside a sequence.</summary>
        private static T SetPlaying<T>(T t, bool playing) where T : Tween
        {
            if (t != null && t.m_active && t.m_parent == null)
            {
                t.m_playing = playing;
            }
            return t;
        }

        /// <summary>Back to the start (delay included) and playing.</summary>
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (t == null || !t.m_active || t.m_parent != null)
            {
                return;
            }
            if (changeDelayTo >= 0f)
            {
                t.m_delay = changeDelayTo;
            }
            t.Rewind();
            if (!includeDelay)
            {
                t.m_elapsedDelay = t.m_delay;
            }
            t.m_playing = true;
        }

        /// <summary>
        /// Stops the tween for good. With complete, it first jumps to its end, which fires OnUpdate
        /// and OnComplete (a tween that loops for ever cannot complete and is just killed).
        /// </summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
            {
                t.DoKill(complete);
            }
        }

        /// <summary>False once the tween was killed or has finished.</summary>
        public static bool IsActive(this Tween t)
        {
            return t != null && t.m_active;
        }

        /// <summary>Length without the delay; infinity when it loops for ever.</summary>
        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null)
            {
                return 0f;
            }
            return includeLoops ? t.FullDuration : t.m_duration;
        }
    }

    /// <summary>Tweens of engine objects. The tween dies quietly when its target is destroyed.</summary>
    public static class ShortcutExtensions
    {
        private static T Target<T>(T tween, Object target) where T : Tween
        {
            tween.SetTarget(target);
            return DOTween.Register(tween);
        }

        private static Tweener FloatTween(Object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Target(new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, DOTween.LerpFloat), target);
        }

        private static Tweener VectorTween(Object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Target(new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, DOTween.LerpVector3), target);
        }

        /// <summary>Tweens the alpha of a colour the target holds, leaving red, green and blue as they are.</summary>
        private static Tweener AlphaTween(Object target, DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return FloatTween(target, () => getter().a, x =>
            {
                Color color = getter();
                color.a = x;
                setter(color);
            }, endValue, duration);
        }

        #region Transform

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return VectorTween(target, () => target.position, x => target.position = x, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return FloatTween(target, () => target.position.x, x =>
            {
                Vector3 position = target.position;
                position.x = x;
                target.position = position;
            }, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return VectorTween(target, () => target.localPosition, x => target.localPosition = x, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return FloatTween(target, () => target.localPosition.y, y =>
            {
                Vector3 position = target.localPosition;
                position.y = y;
                target.localPosition = position;
            }, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return VectorTween(target, () => target.localScale, x => target.localScale = x, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>
        /// Rotates transform.rotation. Fast: the shortest way to the end angles. LocalAxisAdd: the
        /// end value is added around the transform's own axes (any other mode is taken as Fast).
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            System.Func<Quaternion, Vector3, float, Quaternion> evaluate;
            if (mode == RotateMode.LocalAxisAdd)
            {
                evaluate = (start, end, factor) => start * Quaternion.Euler(end.x * factor, end.y * factor, end.z * factor);
            }
            else
            {
                evaluate = (start, end, factor) =>
                {
                    Vector3 from = start.eulerAngles;
                    return Quaternion.Euler(
                        from.x + WrapAngle(end.x - from.x) * factor,
                        from.y + WrapAngle(end.y - from.y) * factor,
                        from.z + WrapAngle(end.z - from.z) * factor);
                };
            }
            return Target(new TweenerCore<Quaternion, Vector3, QuaternionOptions>(() => target.rotation, x => target.rotation = x, endValue, duration, evaluate), target);
        }

        /// <summary>
        /// Shakes the position around where it was when the shake started, in vibrato moves per
        /// second (weaker towards the end with fadeOut), and ends back there.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3[] path = ShakePath(duration, strength, vibrato, randomness, fadeOut);
            Tweener tween = Target(new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.position, x => target.position = x, strength, duration, (start, end, factor) =>
            {
                Vector3 offset = SamplePath(path, factor);
                Vector3 position = new Vector3(start.x + offset.x, start.y + offset.y, start.z + offset.z);
                if (snapping)
                {
                    position = new Vector3(Mathf.Round(position.x), Mathf.Round(position.y), Mathf.Round(position.z));
                }
                return position;
            }), target);
            tween.m_ease = Ease.Linear;
            return tween;
        }

        /// <summary>Shakes the local rotation (strength in degrees) and ends at the start rotation.</summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Vector3[] path = ShakePath(duration, strength, vibrato, randomness, fadeOut);
            Tweener tween = Target(new TweenerCore<Quaternion, Vector3, QuaternionOptions>(() => target.localRotation, x => target.localRotation = x, strength, duration, (start, end, factor) =>
            {
                Vector3 offset = SamplePath(path, factor);
                return start * Quaternion.Euler(offset.x, offset.y, offset.z);
            }), target);
            tween.m_ease = Ease.Linear;
            return tween;
        }

        #endregion

        #region UI and renderers

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return FloatTween(target, () => target.alpha, x => target.alpha = x, endValue, duration);
        }

        public static Tweener DOFade(this UnityEngine.UI.Image target, float endValue, float duration)
        {
            return AlphaTween(target, () => target.color, x => target.color = x, endValue, duration);
        }

        public static Tweener DOColor(this UnityEngine.UI.Image target, Color endValue, float duration)
        {
            return Target(new TweenerCore<Color, Color, ColorOptions>(() => target.color, x => target.color = x, endValue, duration, DOTween.LerpColor), target);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return AlphaTween(target, () => target.color, x => target.color = x, endValue, duration);
        }

        /// <summary>Tweens a named float of the material.</summary>
        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return FloatTween(target, () => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration);
        }

        #endregion

        #region Helpers

        private static float WrapAngle(float angle)
        {
            angle %= 360f;
            if (angle > 180f)
            {
                angle -= 360f;
            }
            else if (angle < -180f)
            {
                angle += 360f;
            }
            return angle;
        }

        /// <summary>
        /// The offsets a shake passes through: one per vibration, each turned about half a circle
        /// from the last (give or take the randomness, in degrees), the last one zero.
        /// </summary>
        private static Vector3[] ShakePath(float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            int count = (int)(vibrato * duration);
            if (count < 2)
            {
                count = 2;
            }

            var path = new Vector3[count];
            float angle = Random.Range(0f, 360f);
            for (int i = 0; i < count - 1; i++)
            {
                if (i > 0)
                {
                    angle = angle - 180f + Random.Range(-randomness, randomness);
                }
                float scale = fadeOut ? 1f - (float)i / count : 1f;
                float radians = angle * Mathf.Deg2Rad;
                float cos = Mathf.Cos(radians);
                float sin = Mathf.Sin(radians);
                path[i] = new Vector3(strength.x * cos * scale, strength.y * sin * scale, strength.z * ((cos + sin) * 0.5f) * scale);
            }
            path[count - 1] = Vector3.zero;
            return path;
        }

        /// <summary>The offset at a point (0..1) of the shake: straight moves between the path's points, from zero.</summary>
        private static Vector3 SamplePath(Vector3[] path, float factor)
        {
            if (factor <= 0f)
            {
                return Vector3.zero;
            }
            if (factor >= 1f)
            {
                return path[path.Length - 1];
            }

            float scaled = factor * path.Length;
            int index = (int)scaled;
            float t = scaled - index;
            Vector3 from = index == 0 ? Vector3.zero : path[index - 1];
            Vector3 to = path[index];
            return DOTween.LerpVector3(from, to, t);
        }

        #endregion
    }
}
