// Stand-in for DOTween (DG.Tweening): Sequence, a timeline of nested tweens, callbacks and intervals.
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    /// <summary>
    /// A timeline. Append puts a tween at the current end, Join at the start of the last item added,
    /// Insert at an absolute time; a nested tween's delay is part of its span on the timeline.
    /// Callbacks fire when play crosses their time (also going backwards in a Yoyo loop), but not
    /// on jumps such as Complete. Nested tweens read their start values when play first reaches
    /// them, and they are driven only by their sequence. The default ease of a sequence is Linear;
    /// another ease bends the whole timeline.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float m_start;
            public float m_end;
            public Tween m_tween;
            public TweenCallback m_callback;
        }

        private readonly List<Item> m_items = new List<Item>();
        private float m_lastInsertPosition;
        private bool m_inclusiveStart = true;

        internal Sequence()
        {
            m_ease = Ease.Linear;
        }

        #region Building

        public Sequence Append(Tween t)
        {
            return Insert(m_duration, t);
        }

        public Sequence Join(Tween t)
        {
            return Insert(m_lastInsertPosition, t);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || ReferenceEquals(t, this) || !t.m_active || t.m_parent != null)
            {
                return this;
            }

            t.m_parent = this;
            t.m_playing = false;
            if (t.m_loops < 0)
            {
                // A nested tween cannot loop for ever.
                t.m_loops = 1;
            }

            float start = atPosition + t.m_delay;
            return AddItem(new Item { m_start = start, m_end = start + t.FullDuration, m_tween = t }, atPosition);
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return InsertCallback(m_duration, callback);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            if (callback == null)
            {
                return this;
            }

            return AddItem(new Item { m_start = atPosition, m_end = atPosition, m_callback = callback }, atPosition);
        }

        /// <summary>Puts the item on the timeline, which grows to its end; Join then inserts at atPosition.</summary>
        private Sequence AddItem(Item item, float atPosition)
        {
            m_items.Add(item);
            m_lastInsertPosition = atPosition;
            if (item.m_end > m_duration)
            {
                m_duration = item.m_end;
            }
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            m_lastInsertPosition = m_duration;
            if (interval > 0f)
            {
                m_duration += interval;
            }
            return this;
        }

        #endregion

        #region Timeline

        internal override void Startup()
        {
        }

        /// <summary>Timeline time shown for a position inside a loop (Yoyo and the ease applied).</summary>
        private float TimelinePosition(int loopIndex, float position)
        {
            if (m_duration <= 0f)
            {
                return 0f;
            }
            float t = position / m_duration;
            if (m_loopType == LoopType.Yoyo && (loopIndex % 2) == 1)
            {
                t = 1f - t;
            }
            if (m_ease == Ease.Linear)
            {
                return t * m_duration;
            }
            return EaseManager.Evaluate(m_ease, t) * m_duration;
        }

        internal override void ApplyState(int fromLoops, float fromPosition, bool updateMode)
        {
            int targetLoop = m_completedLoops;
            float targetPosition = m_position;
            if (m_complete)
            {
                targetLoop = System.Math.Max(0, m_completedLoops - 1);
                targetPosition = m_duration;
            }

            bool backwards = targetLoop < fromLoops || (targetLoop == fromLoops && targetPosition < fromPosition);
            if (backwards)
            {
                // Only rewinds go backwards: straight to the target, no callbacks.
                Traverse(TimelinePosition(fromLoops, fromPosition), TimelinePosition(targetLoop, targetPosition), false);
                return;
            }

            int loop = fromLoops;
            float position = fromPosition;
            while (loop < targetLoop)
            {
                Traverse(TimelinePosition(loop, position), TimelinePosition(loop, m_duration), updateMode);
                if (!m_active || m_targetLost)
                {
                    return;
                }
                loop++;
                position = 0f;
                if (m_loopType != LoopType.Yoyo)
                {
                    // A new Restart loop: nested tweens go back to their start values.
                    Traverse(m_duration, 0f, false);
                    if (!m_active || m_targetLost)
                    {
                        return;
                    }
                    m_inclusiveStart = true;
                }
            }
            Traverse(TimelinePosition(loop, position), TimelinePosition(targetLoop, targetPosition), updateMode);
        }

        /// <summary>
        /// Plays the timeline from one time to another, driving the nested tweens in order (reverse
        /// order when going backwards) and firing the callbacks crossed when fireCallbacks is set.
        /// </summary>
        private void Traverse(float from, float to, bool fireCallbacks)
        {
            if (to >= from)
            {
                bool inclusive = m_inclusiveStart;
                if (fireCallbacks)
                {
                    m_inclusiveStart = false;
                }
                for (int i = 0; i < m_items.Count; i++)
                {
                    Item item = m_items[i];
                    if (item.m_callback != null)
                    {
                        bool after = item.m_start > from + k_epsilon || (inclusive && item.m_start >= from - k_epsilon);
                        if (fireCallbacks && after && item.m_start <= to + k_epsilon)
                        {
                            Invoke(item.m_callback);
                            if (!m_active)
                            {
                                return;
                            }
                        }
                        continue;
                    }

                    Tween t = item.m_tween;
                    if (to < item.m_start - k_epsilon)
                    {
                        continue;
                    }
                    if (from > item.m_end + k_epsilon || (from >= item.m_end - k_epsilon && t.m_complete))
                    {
                        continue;
                    }
                    DriveNested(t, to - item.m_start, fireCallbacks);
                    if (!m_active || m_targetLost)
                    {
                        return;
                    }
                }
            }
            else
            {
                for (int i = m_items.Count - 1; i >= 0; i--)
                {
                    Item item = m_items[i];
                    if (item.m_callback != null)
                    {
                        if (fireCallbacks && item.m_start < from - k_epsilon && item.m_start >= to - k_epsilon)
                        {
                            Invoke(item.m_callback);
                            if (!m_active)
                            {
                                return;
                            }
                        }
                        continue;
                    }

                    Tween t = item.m_tween;
                    if (!t.m_startupDone || from < item.m_start - k_epsilon)
                    {
                        continue;
                    }
                    if (to > item.m_end + k_epsilon && t.m_complete)
                    {
                        continue;
                    }
                    DriveNested(t, to - item.m_start, fireCallbacks);
                    if (!m_active || m_targetLost)
                    {
                        return;
                    }
                }
            }
        }

        private void DriveNested(Tween t, float localTime, bool updateMode)
        {
            float full = t.FullDuration;
            if (localTime > full)
            {
                localTime = full;
            }
            if (localTime < 0f)
            {
                localTime = 0f;
            }
            t.GotoFull(localTime, updateMode);
            if (t.m_targetLost)
            {
                m_targetLost = true;
            }
        }

        internal override void Rewind()
        {
            base.Rewind();
            m_inclusiveStart = true;
        }

        internal override void KillQuietly()
        {
            base.KillQuietly();
            for (int i = 0; i < m_items.Count; i++)
            {
                if (m_items[i].m_tween != null)
                {
                    m_items[i].m_tween.KillQuietly();
                }
            }
        }

        #endregion
    }
}
