// Stand-in for the Spine runtime (Spine, Spine.Unity): skeleton data, animations, events and the skeleton.
using System;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>A list whose backing array callers may read directly (Items), valid up to Count.</summary>
    public class ExposedList<T>
    {
        public T[] Items;
        public int Count;

        public ExposedList()
        {
            Items = new T[4];
        }

        public ExposedList(int capacity)
        {
            Items = new T[capacity > 0 ? capacity : 4];
        }

        public void Add(T item)
        {
            EnsureCapacity(Count + 1);
            Items[Count++] = item;
        }

        public void Clear()
        {
            Array.Clear(Items, 0, Count);
            Count = 0;
        }

        /// <summary>Grows the array so at least min items fit.</summary>
        public void EnsureCapacity(int min)
        {
            if (Items.Length < min)
            {
                int capacity = Math.Max(min, Items.Length * 2);
                Array.Resize(ref Items, capacity);
            }
        }

    }

    /// <summary>
    /// An animation known by name. No skeleton data exists, so it has no timelines: it lasts
    /// Duration seconds (1 unless set) and may carry Events, raised when play crosses their Time.
    /// </summary>
    public class Animation
    {
        internal const float k_defaultDuration = 1f;

        private readonly string m_name;
        private readonly List<Event> m_events = new List<Event>();

        public Animation(string name, float duration)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name", "name cannot be null.");
            }
            m_name = name;
            Duration = duration;
        }

        public string Name
        {
            get { return m_name; }
        }

        public float Duration { get; set; }

        /// <summary>Events keyed in this animation (stand-in: what its event timeline would hold).</summary>
        public List<Event> Events
        {
            get { return m_events; }
        }

        public override string ToString()
        {
            return m_name;
        }
    }

    /// <summary>The setup values of an event.</summary>
    public class EventData
    {
        private readonly string m_name;

        public EventData(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name", "name cannot be null.");
            }
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }

        public int Int { get; set; }
        public string String { get; set; }

        public override string ToString()
        {
            return m_name;
        }
    }

    /// <summary>An event fired at Time during an animation; its values start as the data's.</summary>
    public class Event
    {
        private readonly EventData m_data;
        private readonly float m_time;

        public Event(float time, EventData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "data cannot be null.");
            }
            m_time = time;
            m_data = data;
            String = data.String;
        }

        public EventData Data
        {
            get { return m_data; }
        }

        public float Time
        {
            get { return m_time; }
        }

        public string String { get; set; }

        public override string ToString()
        {
            return m_data.Name;
        }
    }

    /// <summary>
    /// The data of a skeleton. Every animation name is known: FindAnimation makes the animation
    /// on first request (lasting 1 second) and returns the same one afterwards.
    /// </summary>
    public class SkeletonData
    {
        private readonly ExposedList<Animation> m_animations = new ExposedList<Animation>();

        public Animation FindAnimation(string animationName)
        {
            if (animationName == null)
            {
                throw new ArgumentNullException("animationName", "animationName cannot be null.");
            }

            Animation[] items = m_animations.Items;
            for (int i = 0; i < m_animations.Count; i++)
            {
                if (items[i].Name == animationName)
                {
                    return items[i];
                }
            }

            var animation = new Animation(animationName, Animation.k_defaultDuration);
            m_animations.Add(animation);
            return animation;
        }
    }

    /// <summary>A posed instance of skeleton data; here only its alpha (A, 1 = opaque) is kept.</summary>
    public class Skeleton
    {
        private readonly SkeletonData m_data;

        public Skeleton(SkeletonData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "data cannot be null.");
            }
            m_data = data;
            A = 1f;
        }

        public float A { get; set; }
    }

    /// <summary>An atlas texture page, passed to TextureLoader.Load; nothing is loaded here.</summary>
    public class AtlasPage
    {
    }
}
