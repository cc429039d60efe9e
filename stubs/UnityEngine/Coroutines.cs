// Stand-in for the Unity engine (UnityEngine): Coroutine, the yield instructions, AsyncOperation and ResourceRequest.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the objects a coroutine yields to wait.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine; yielding it waits until it finishes.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            None,
            NextFrame,
            Seconds,
            Custom,
            EndOfFrame,
            Child,
            Async
        }

        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal bool m_done;
        internal Wait m_wait;
        internal int m_yieldFrame;
        internal float m_resumeTime;
        internal CustomYieldInstruction m_custom;
        internal AsyncOperation m_async;
        internal Coroutine m_child;
        internal readonly List<Coroutine> m_waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }
    }

    /// <summary>Waits the given scaled seconds (frames run by Engine.RunFrame).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    /// <summary>Resumes at the end of the frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A wait that lasts while keepWaiting is true (checked once per frame, after Update).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>Waits until the predicate is true.</summary>
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_predicate(); }
        }
    }

    /// <summary>Waits the given unscaled seconds of Time.realtimeSinceStartup.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_waitUntil;

        public WaitForSecondsRealtime(float time)
        {
            m_waitUntil = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < m_waitUntil; }
        }
    }

    /// <summary>
    /// Work that completes on a later frame (scene loads, resource requests). Done at the end of
    /// a frame that Engine.RunFrame runs after the one it was made in.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_completed;
        private bool m_allowSceneActivation = true;

        internal int m_createdFrame;
        internal Func<AsyncOperation, bool> m_advance;

        internal AsyncOperation()
        {
            m_createdFrame = Time.frameCount;
        }

        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        /// <summary>While false, a scene load stops at progress 0.9 and does not switch scenes.</summary>
        public bool allowSceneActivation
        {
            get { return m_allowSceneActivation; }
            set { m_allowSceneActivation = value; }
        }

        internal void Complete()
        {
            if (isDone)
            {
                return;
            }
            progress = 1f;
            isDone = true;
            Action<AsyncOperation> handler = m_completed;
            m_completed = null;
            if (handler != null)
            {
                try
                {
                    handler(this);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
    }

    /// <summary>An asynchronous Resources load; the asset is loaded (and kept by Resources) once isDone.</summary>
    public class ResourceRequest : AsyncOperation
    {
        /// <summary>
        /// Unity's ResourceRequest also exposes the loaded object through an asset property; this
        /// class declares nothing beyond an empty internal constructor, so the asset cannot be
        /// reached from the request itself.
        /// </summary>
        internal ResourceRequest()
        {
        }
    }

    /// <summary>Runs coroutines: starting, resuming at the points of a frame, stopping.</summary>
    internal static class Coroutines
    {
        private static List<Coroutine> s_running = new List<Coroutine>();
        private static bool s_needsCompacting;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            s_running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void Stop(Coroutine coroutine)
        {
            if (coroutine == null || coroutine.m_done)
            {
                return;
            }
            Finish(coroutine, false);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if (coroutine.m_owner == owner && coroutine.m_routine == routine && !coroutine.m_done)
                {
                    Finish(coroutine, false);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if ((object)coroutine.m_owner == owner && !coroutine.m_done)
                {
                    Finish(coroutine, false);
                }
            }
        }

        internal static void Clear()
        {
            s_running = new List<Coroutine>();
            s_needsCompacting = false;
        }

        /// <summary>After Update: yield null, WaitForSeconds, custom waits and async operations.</summary>
        internal static void ResumeAfterUpdate()
        {
            int frame = Time.frameCount;
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if (coroutine.m_done || coroutine.m_yieldFrame >= frame)
                {
                    continue;
                }
                bool resume = false;
                switch (coroutine.m_wait)
                {
                    case Coroutine.Wait.NextFrame:
                        resume = true;
                        break;
                    case Coroutine.Wait.Seconds:
                        resume = Time.time >= coroutine.m_resumeTime;
                        break;
                    case Coroutine.Wait.Custom:
                        resume = !KeepWaiting(coroutine);
                        break;
                    case Coroutine.Wait.Async:
                        resume = coroutine.m_async.isDone;
                        break;
                }
                if (resume && !coroutine.m_done)
                {
                    Step(coroutine);
                }
            }
            Compact();
        }

        /// <summary>At the end of the frame: WaitForEndOfFrame.</summary>
        internal static void ResumeAtEndOfFrame()
        {
            foreach (Coroutine coroutine in s_running.ToArray())
            {
                if (!coroutine.m_done && coroutine.m_wait == Coroutine.Wait.EndOfFrame && coroutine.m_yieldFrame <= Time.frameCount)
                {
                    // A coroutine that yields WaitForEndOfFrame again from here waits for the next frame's end.
                    if (coroutine.m_yieldFrame == Time.frameCount && coroutine.m_resumeTime < 0f)
                    {
                        continue;
                    }
                    Step(coroutine);
                }
            }
            Compact();
        }

        private static bool KeepWaiting(Coroutine coroutine)
        {
            try
            {
                return coroutine.m_custom.keepWaiting;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception, coroutine.m_owner);
                Finish(coroutine, false);
                return true;
            }
        }

        /// <summary>Runs the routine to its next yield and records what it waits for.</summary>
        private static void Step(Coroutine coroutine)
        {
            while (true)
            {
                if (coroutine.m_done)
                {
                    return;
                }
                coroutine.m_wait = Coroutine.Wait.None;
                bool moved;
                try
                {
                    moved = coroutine.m_routine.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception, coroutine.m_owner);
                    moved = false;
                }
                if (coroutine.m_done)
                {
                    return;
                }
                if (!moved)
                {
                    Finish(coroutine, true);
                    return;
                }

                object yielded = coroutine.m_routine.Current;
                coroutine.m_yieldFrame = Time.frameCount;
                coroutine.m_resumeTime = 0f;
                if (yielded == null)
                {
                    coroutine.m_wait = Coroutine.Wait.NextFrame;
                }
                else if (yielded is WaitForSeconds)
                {
                    coroutine.m_wait = Coroutine.Wait.Seconds;
                    coroutine.m_resumeTime = Time.time + ((WaitForSeconds)yielded).m_seconds;
                }
                else if (yielded is WaitForEndOfFrame)
                {
                    coroutine.m_wait = Coroutine.Wait.EndOfFrame;
                    // Yielded during the end-of-frame pass itself: wait for the next frame's end.
                    coroutine.m_resumeTime = Engine.s_phase == Engine.Phase.EndOfFrame ? -1f : 0f;
                }
                else if (yielded is CustomYieldInstruction)
                {
                    coroutine.m_wait = Coroutine.Wait.Custom;
                    coroutine.m_custom = (CustomYieldInstruction)yielded;
                }
                else if (yielded is Coroutine)
                {
                    Coroutine child = (Coroutine)yielded;
                    if (child.m_done)
                    {
                        continue;
                    }
                    coroutine.m_wait = Coroutine.Wait.Child;
                    coroutine.m_child = child;
                    child.m_waiters.Add(coroutine);
                }
                else if (yielded is IEnumerator)
                {
                    var child = new Coroutine(coroutine.m_owner, (IEnumerator)yielded);
                    s_running.Add(child);
                    coroutine.m_wait = Coroutine.Wait.Child;
                    coroutine.m_child = child;
                    child.m_waiters.Add(coroutine);
                    Step(child);
                    if (child.m_done)
                    {
                        // Finished without yielding: the parent has already been resumed.
                        return;
                    }
                }
                else if (yielded is AsyncOperation)
                {
                    coroutine.m_wait = Coroutine.Wait.Async;
                    coroutine.m_async = (AsyncOperation)yielded;
                }
                else
                {
                    coroutine.m_wait = Coroutine.Wait.NextFrame;
                }
                return;
            }
        }

        /// <summary>
        /// Ends a coroutine. Coroutines waiting on it resume now when it ran to its end, or after
        /// the next Update when it was stopped.
        /// </summary>
        private static void Finish(Coroutine coroutine, bool completed)
        {
            coroutine.m_done = true;
            s_needsCompacting = true;
            coroutine.m_custom = null;
            coroutine.m_async = null;
            if (coroutine.m_child != null)
            {
                coroutine.m_child.m_waiters.Remove(coroutine);
                coroutine.m_child = null;
            }

            Coroutine[] waiters = coroutine.m_waiters.ToArray();
            coroutine.m_waiters.Clear();
            foreach (Coroutine waiter in waiters)
            {
                if (waiter.m_done || waiter.m_child != coroutine)
                {
                    continue;
                }
                waiter.m_child = null;
                if (completed)
                {
                    Step(waiter);
                }
                else
                {
                    waiter.m_wait = Coroutine.Wait.NextFrame;
                    waiter.m_yieldFrame = Time.frameCount;
                }
            }
        }

        private static void Compact()
        {
            if (s_needsCompacting)
            {
                s_running.RemoveAll(c => c.m_done);
                s_needsCompacting = false;
            }
        }
    }
}
