// Stand-in for the Spine runtime (Spine, Spine.Unity): skeleton data, animations, events and the skeleton.
using System;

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
    /// An animation known by name. No skeleton data exists, so it has no timelines and no events:
    /// it lasts Duration seconds.
    /// </summary>
    public class Animation
    {
        internal const float k_defaultDuration = 1f;

        private readonly string m_name;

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

        public override string ToString()
        {
            return m_name;
        }
    }

    /// <summary>The setup values of an event.</summary>
    public class EventData
    {
        public int Int { get; set; }
        public string String { get; set; }
    }

    /// <summary>An event fired during an animation. No animation carries one here, so none is made.</summary>
    public class Event
    {
        public EventData Data { get; set; }
        public string String { get; set; }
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
        public float A { get; set; } = 1f;
    }

    /// <summary>An atlas texture page, passed to TextureLoader.Load; nothing is loaded here.</summary>
    public class AtlasPage
    {
    }
}
