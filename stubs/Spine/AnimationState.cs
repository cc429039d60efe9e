// Stand-in for the Spine runtime (Spine, Spine.Unity): AnimationState and TrackEntry, the tracks that play animations.
using System;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>
    /// One animation playing (or queued) on a track. Entries queued with AddAnimation hang off
    /// Next; Delay is the time on the previous entry's track clock at which this one starts.
    /// </summary>
    public class TrackEntry
    {
        internal Animation animation;
        internal TrackEntry next;
        internal int trackIndex;
        internal bool loop;
        internal float delay;
        internal float trackTime;
        internal float trackEnd = float.MaxValue;

        // Stand-in bookkeeping: whether a one-shot entry raised its Complete.
        internal bool completeFired;

        public Animation Animation
        {
            get { return animation; }
        }

        /// <summary>A looping entry raises Complete at the end of every loop.</summary>
        public bool Loop
        {
            get { return loop; }
            set { loop = value; }
        }

        /// <summary>The entry queued after this one, or null.</summary>
        public TrackEntry Next
        {
            get { return next; }
        }

        public int TrackIndex
        {
            get { return trackIndex; }
        }

        public override string ToString()
        {
            return animation == null ? "<none>" : animation.Name;
        }
    }

    /// <summary>
    /// Plays animations on tracks. Update advances each track's current entry and raises Complete
    /// at the end of each loop of a looping entry (once for a one-shot entry), then moves on to the
    /// queued Next entry when its delay is reached (Start for the new one). The empty animation
    /// ("&lt;empty&gt;", 0 seconds) added by AddEmptyAnimation stays for its mix duration and then
    /// clears the track. There is no mixing: a replaced entry ends at once. No animation carries
    /// Spine events here, so Event is never raised. Events queued during an update are delivered
    /// at its end; SetAnimation / AddAnimation deliver theirs at once.
    /// </summary>
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);

        private enum EventType
        {
            Start,
            Complete,
        }

        private struct QueuedEvent
        {
            public EventType m_type;
            public TrackEntry m_entry;
        }

        internal const float k_epsilon = 0.00001f;

        private static readonly Animation s_emptyAnimation = new Animation("<empty>", 0f);

        private readonly SkeletonData m_data;
        private readonly ExposedList<TrackEntry> m_tracks = new ExposedList<TrackEntry>();
        private readonly List<QueuedEvent> m_queue = new List<QueuedEvent>();
        private bool m_draining;
        private bool m_drainDisabled;

        public event TrackEntryDelegate Start;
        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;

        public AnimationState(SkeletonData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "data cannot be null.");
            }
            m_data = data;
        }

        /// <summary>The current entry of each track (null for an empty track), indexed by track.</summary>
        public ExposedList<TrackEntry> Tracks
        {
            get { return m_tracks; }
        }

        #region Playing

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, m_data.FindAnimation(animationName), loop);
        }

        /// <summary>Replaces the track's current entry (which ends) and drops what was queued after it.</summary>
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation", "animation cannot be null.");
            }

            TrackEntry current = ExpandToIndex(trackIndex);
            if (current != null)
            {
                current.next = null;
            }

            TrackEntry entry = NewTrackEntry(trackIndex, animation, loop);
            SetCurrent(trackIndex, entry);
            Drain();
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return AddAnimation(trackIndex, m_data.FindAnimation(animationName), loop, delay);
        }

        /// <summary>
        /// Queues an animation after the last entry of the track (plays at once on an empty track).
        /// A delay of 0 or less starts it when the last entry's current loop ends (a one-shot entry:
        /// at its end, or next update if already past it), plus the delay; a positive delay counts
        /// from the start of the last entry.
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation", "animation cannot be null.");
            }

            TrackEntry last = ExpandToIndex(trackIndex);
            if (last != null)
            {
                while (last.next != null)
                {
                    last = last.next;
                }
            }

            TrackEntry entry = NewTrackEntry(trackIndex, animation, loop);
            if (last == null)
            {
                SetCurrent(trackIndex, entry);
                Drain();
            }
            else
            {
                last.next = entry;
                if (delay <= 0f)
                {
                    float duration = last.animation.Duration;
                    if (duration > 0f)
                    {
                        if (last.loop)
                        {
                            delay += duration * (1 + (int)((last.trackTime + k_epsilon) / duration));
                        }
                        else
                        {
                            delay += Math.Max(duration, last.trackTime);
                        }
                    }
                    else
                    {
                        delay = last.trackTime;
                    }
                }
            }

            entry.delay = delay;
            return entry;
        }

        /// <summary>
        /// Queues the empty animation, which holds the track for mixDuration seconds and then
        /// clears it. With a delay of 0 or less it starts mixDuration before the last entry ends.
        /// </summary>
        public TrackEntry AddEmptyAnimation(int trackIndex, float mixDuration, float delay)
        {
            if (delay <= 0f)
            {
                delay -= mixDuration;
            }
            TrackEntry entry = AddAnimation(trackIndex, s_emptyAnimation, false, delay);
            entry.trackEnd = mixDuration;
            return entry;
        }

        /// <summary>The current entry of a track, or null.</summary>
        public TrackEntry GetCurrent(int trackIndex)
        {
            if (trackIndex < 0 || trackIndex >= m_tracks.Count)
            {
                return null;
            }
            return m_tracks.Items[trackIndex];
        }

        /// <summary>Ends every track's current entry, drops what was queued after it and empties the tracks.</summary>
        public void ClearTracks()
        {
            for (int i = 0; i < m_tracks.Count; i++)
            {
                TrackEntry current = m_tracks.Items[i];
                if (current != null)
                {
                    current.next = null;
                }
            }
            m_tracks.Clear();
        }

        #endregion

        #region Update

        /// <summary>Advances every track by delta seconds and delivers the events raised.</summary>
        public void Update(float delta)
        {
            bool oldDrainDisabled = m_drainDisabled;
            m_drainDisabled = true;
            try
            {
                for (int i = 0; i < m_tracks.Count; i++)
                {
                    TrackEntry current = m_tracks.Items[i];
                    if (current != null)
                    {
                        UpdateTrack(i, current, delta);
                    }
                }
            }
            finally
            {
                m_drainDisabled = oldDrainDisabled;
            }
            Drain();
        }

        private void UpdateTrack(int trackIndex, TrackEntry current, float delta)
        {
            float currentDelta = delta;
            if (current.delay > 0f)
            {
                current.delay -= currentDelta;
                if (current.delay > 0f)
                {
                    return;
                }
                currentDelta = -current.delay;
                current.delay = 0f;
            }

            float last = current.trackTime;
            current.trackTime += currentDelta;
            QueueTimeEvents(current, last, current.trackTime);

            TrackEntry next = current.next;
            if (next != null)
            {
                if (current.trackTime >= next.delay - k_epsilon)
                {
                    // Carries over the part of this update after the switch point.
                    float leftover = Math.Min(current.trackTime - next.delay, currentDelta);
                    if (leftover < 0f)
                    {
                        leftover = 0f;
                    }
                    next.delay = 0f;
                    SetCurrent(trackIndex, next);
                    next.trackTime = leftover;
                    QueueTimeEvents(next, 0f, next.trackTime);
                }
            }
            else if (current.trackTime >= current.trackEnd - k_epsilon)
            {
                m_tracks.Items[trackIndex] = null;
            }
        }

        /// <summary>Queues the Completes crossed when the entry moves from one track time to another.</summary>
        private void QueueTimeEvents(TrackEntry entry, float from, float to)
        {
            float duration = entry.animation.Duration;

            if (duration <= 0f)
            {
                if (entry.loop || !entry.completeFired)
                {
                    entry.completeFired = true;
                    Queue(EventType.Complete, entry);
                }
                return;
            }

            if (!entry.loop)
            {
                if (!entry.completeFired && to >= duration - k_epsilon)
                {
                    entry.completeFired = true;
                    Queue(EventType.Complete, entry);
                }
                return;
            }

            int fromLoop = (int)Math.Floor((from + k_epsilon) / duration);
            int toLoop = (int)Math.Floor((to + k_epsilon) / duration);
            for (int loop = fromLoop; loop < toLoop; loop++)
            {
                Queue(EventType.Complete, entry);
            }
        }

        #endregion

        #region Entries and events

        private TrackEntry ExpandToIndex(int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index", "index must be >= 0.");
            }
            if (index < m_tracks.Count)
            {
                return m_tracks.Items[index];
            }
            m_tracks.EnsureCapacity(index + 1);
            m_tracks.Count = index + 1;
            return null;
        }

        private static TrackEntry NewTrackEntry(int trackIndex, Animation animation, bool loop)
        {
            return new TrackEntry
            {
                trackIndex = trackIndex,
                animation = animation,
                loop = loop,
            };
        }

        private void SetCurrent(int trackIndex, TrackEntry entry)
        {
            m_tracks.Items[trackIndex] = entry;
            Queue(EventType.Start, entry);
        }

        private void Queue(EventType type, TrackEntry entry)
        {
            m_queue.Add(new QueuedEvent { m_type = type, m_entry = entry });
        }

        /// <summary>Delivers the queued events; handlers may play animations, whose events follow.</summary>
        private void Drain()
        {
            if (m_draining || m_drainDisabled)
            {
                return;
            }
            m_draining = true;
            try
            {
                for (int i = 0; i < m_queue.Count; i++)
                {
                    QueuedEvent queued = m_queue[i];
                    switch (queued.m_type)
                    {
                        case EventType.Start:
                            if (Start != null)
                            {
                                Start(queued.m_entry);
                            }
                            break;
                        case EventType.Complete:
                            if (Complete != null)
                            {
                                Complete(queued.m_entry);
                            }
                            break;
                    }
                }
            }
            finally
            {
                m_queue.Clear();
                m_draining = false;
            }
        }

        #endregion
    }
}
