// Stand-in for DOTween (DG.Tweening): Tween, Tweener and TweenerCore, with delay, loops, easing and callbacks.
using System;
using DG.Tweening.Core;

namespace DG.Tweening
{
    /// <summary>
    /// The base of tweeners and sequences. A tween plays by itself from the frame after its
    /// creation; its delay runs first, then its loops. Callbacks: OnStart once when it first plays
    /// (after the delay), OnUpdate on every step, OnStepComplete at the end of every loop and
    /// OnComplete once at the end. A finished root tween is killed (IsActive() turns false).
    /// </summary>
    public abstract class Tween
    {
        internal const float k_epsilon = 0.00001f;

        // Timeline settings.
        internal float m_duration;
        internal float m_delay;
        internal int m_loops = 1;
        internal LoopType m_loopType = LoopType.Restart;
        internal Ease m_ease = Ease.OutQuad;

        internal TweenCallback m_onStart;
        internal TweenCallback m_onUpdate;
        internal TweenCallback m_onStepComplete;
        internal TweenCallback m_onComplete;

        // Play state.
        internal bool m_active = true;
        internal bool m_playing = true;
        internal bool m_startupDone;
        internal bool m_playedOnce;
        internal bool m_complete;
        internal float m_elapsedDelay;
        internal int m_completedLoops;
        internal float m_position;
        internal int m_creationFrame;
        internal Sequence m_parent;

        // The engine object the tween drives (shortcuts only); when it is destroyed the tween dies.
        internal UnityEngine.Object m_target;
        internal bool m_hasTarget;
        internal bool m_targetLost;

        internal Tween()
        {
        }

        /// <summary>Loops of -1 play for ever; a zero-length tween cannot.</summary>
        internal int EffectiveLoops
        {
            get { return (m_loops < 0 && m_duration <= 0f) ? 1 : m_loops; }
        }

        internal float FullDuration
        {
            get
            {
                int loops = EffectiveLoops;
                return loops < 0 ? float.PositiveInfinity : m_duration * loops;
            }
        }

        internal float FullPosition
        {
            get { return m_complete ? FullDuration : m_completedLoops * m_duration + m_position; }
        }

        internal bool IsTargetDestroyed
        {
            get { return m_hasTarget && m_target == null; }
        }

        internal void SetTarget(UnityEngine.Object target)
        {
            m_target = target;
            m_hasTarget = !ReferenceEquals(target, null);
        }

        /// <summary>Reads the start values, the first time the tween plays.</summary>
        internal abstract void Startup();

        /// <summary>Shows the state just reached (m_completedLoops, m_position, m_complete).</summary>
        internal abstract void ApplyState(int fromLoops, float fromPosition, bool updateMode);

        /// <summary>
        /// Moves to a position on the full timeline (delay excluded). updateMode is true for
        /// ordinary play, false for jumps (Complete, Rewind), which skip OnStart and OnStepComplete.
        /// </summary>
        internal void GotoFull(float to, bool updateMode)
        {
            if (!m_startupDone)
            {
                m_startupDone = true;
                Startup();
            }

            if (updateMode && !m_playedOnce)
            {
                m_playedOnce = true;
                Invoke(m_onStart);
                if (!m_active)
                {
                    return;
                }
            }

            bool wasComplete = m_complete;
            int fromLoops = m_completedLoops;
            float fromPosition = m_position;

            int loops = EffectiveLoops;
            float full = FullDuration;
            if (to < 0f)
            {
                to = 0f;
            }

            if (to >= full - k_epsilon)
            {
                m_complete = true;
                m_completedLoops = loops;
                m_position = m_duration;
            }
            else
            {
                m_complete = false;
                int completed = (int)Math.Floor((to + k_epsilon) / m_duration);
                float position = to - completed * m_duration;
                m_completedLoops = completed;
                m_position = position < 0f ? 0f : position;
            }

            ApplyState(fromLoops, fromPosition, updateMode);
            if (!m_active || m_targetLost)
            {
                return;
            }

            Invoke(m_onUpdate);

            if (updateMode)
            {
                int steps = m_completedLoops - fromLoops;
                for (int i = 0; i < steps && m_active; i++)
                {
                    Invoke(m_onStepComplete);
                }
            }

            if (m_active && m_complete && !wasComplete)
            {
                Invoke(m_onComplete);
            }
        }

        /// <summary>Advances a root tween by one frame's time: its delay first, then its loops.</summary>
        internal void RootUpdate(float deltaTime)
        {
            if (IsTargetDestroyed)
            {
                KillQuietly();
                return;
            }

            if (m_elapsedDelay < m_delay)
            {
                m_elapsedDelay += deltaTime;
                if (m_elapsedDelay < m_delay - k_epsilon)
                {
                    return;
                }
                deltaTime = m_elapsedDelay - m_delay;
                if (deltaTime < 0f)
                {
                    deltaTime = 0f;
                }
                m_elapsedDelay = m_delay;
            }

            GotoFull(FullPosition + deltaTime, true);

            if (m_targetLost)
            {
                KillQuietly();
            }
            else if (m_active && m_complete)
            {
                KillQuietly();
            }
        }

        /// <summary>Back to the start, delay included, without callbacks other than OnUpdate.</summary>
        internal virtual void Rewind()
        {
            m_elapsedDelay = 0f;
            if (m_startupDone && (m_completedLoops > 0 || m_position > 0f || m_complete))
            {
                GotoFull(0f, false);
            }
            m_complete = false;
            m_completedLoops = 0;
            m_position = 0f;
            m_playedOnce = false;
        }

        internal void DoComplete()
        {
            if (!m_active || m_parent != null || EffectiveLoops < 0)
            {
                return;
            }
            if (!m_complete)
            {
                m_elapsedDelay = m_delay;
                GotoFull(FullDuration, false);
            }
            KillQuietly();
        }

        internal void DoKill(bool complete)
        {
            if (!m_active || m_parent != null)
            {
                return;
            }
            if (complete && EffectiveLoops >= 0)
            {
                DoComplete();
            }
            KillQuietly();
        }

        /// <summary>Stops the tween for good without any callback.</summary>
        internal virtual void KillQuietly()
        {
            m_active = false;
            m_playing = false;
        }

        /// <summary>Runs a callback; an exception in it is logged and the tween goes on.</summary>
        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
            }
        }
    }

    /// <summary>A tween that drives one value from its start (read when it first plays) to an end.</summary>
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }

        /// <summary>Sets the value for an eased factor (0 = start, 1 = end; beyond for overshoot and Incremental loops).</summary>
        internal abstract void ApplyFactor(float factor);

        internal override void ApplyState(int fromLoops, float fromPosition, bool updateMode)
        {
            if (IsTargetDestroyed)
            {
                m_targetLost = true;
                return;
            }

            int loopIndex = m_completedLoops;
            float position = m_position;
            if (m_complete)
            {
                loopIndex = Math.Max(0, m_completedLoops - 1);
                position = m_duration;
            }

            float t = m_duration > 0f ? position / m_duration : 1f;
            if (t > 1f)
            {
                t = 1f;
            }
            if (m_loopType == LoopType.Yoyo && (loopIndex % 2) == 1)
            {
                t = 1f - t;
            }

            float factor = EaseManager.Evaluate(m_ease, t);
            if (m_loopType == LoopType.Incremental)
            {
                factor += loopIndex;
            }
            ApplyFactor(factor);
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>
    /// A tweener of a getter/setter pair. The start value is read from the getter the first time
    /// the tween plays; every update writes Evaluate(start, end, eased factor) through the setter.
    /// </summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal DOGetter<T1> m_getter;
        internal DOSetter<T1> m_setter;
        internal T2 m_endValue;
        internal T1 m_startValue;
        internal Func<T1, T2, float, T1> m_evaluate;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2, float, T1> evaluate)
        {
            m_getter = getter;
            m_setter = setter;
            m_endValue = endValue;
            m_duration = duration > 0f ? duration : 0f;
            m_evaluate = evaluate;
        }

        internal override void Startup()
        {
            m_startValue = m_getter();
        }

        internal override void ApplyFactor(float factor)
        {
            m_setter(m_evaluate(m_startValue, m_endValue, factor));
        }
    }

    /// <summary>The easing formulas, on a normalised time 0..1.</summary>
    internal static class EaseManager
    {
        private const float k_backOvershoot = 1.70158f;
        private const float k_halfPi = (float)(Math.PI * 0.5);

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * k_halfPi);
                case Ease.OutSine:
                    return (float)Math.Sin(t * k_halfPi);
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad:
                    return t * t;
                case Ease.InOutQuad:
                    if (t < 0.5f)
                    {
                        return 2f * t * t;
                    }
                    return -1f + (4f - 2f * t) * t;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    {
                        float u = t - 1f;
                        return u * u * u + 1f;
                    }
                case Ease.InOutCubic:
                    if (t < 0.5f)
                    {
                        return 4f * t * t * t;
                    }
                    {
                        float u = 2f * t - 2f;
                        return 0.5f * u * u * u + 1f;
                    }
                case Ease.InCirc:
                    return -((float)Math.Sqrt(Math.Max(0f, 1f - t * t)) - 1f);
                case Ease.OutCirc:
                    {
                        float u = t - 1f;
                        return (float)Math.Sqrt(Math.Max(0f, 1f - u * u));
                    }
                case Ease.InOutCirc:
                    if (t < 0.5f)
                    {
                        return 0.5f * (1f - (float)Math.Sqrt(Math.Max(0f, 1f - 4f * t * t)));
                    }
                    {
                        float u = 2f * t - 2f;
                        return 0.5f * ((float)Math.Sqrt(Math.Max(0f, 1f - u * u)) + 1f);
                    }
                case Ease.InBack:
                    return t * t * ((k_backOvershoot + 1f) * t - k_backOvershoot);
                case Ease.OutBack:
                    {
                        float u = t - 1f;
                        return u * u * ((k_backOvershoot + 1f) * u + k_backOvershoot) + 1f;
                    }
                case Ease.InOutBack:
                    {
                        float s = k_backOvershoot * 1.525f;
                        float u = t * 2f;
                        if (u < 1f)
                        {
                            return 0.5f * (u * u * ((s + 1f) * u - s));
                        }
                        u -= 2f;
                        return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
                    }
                default:
                    // OutQuad, also the default for Unset.
                    return -t * (t - 2f);
            }
        }
    }
}
