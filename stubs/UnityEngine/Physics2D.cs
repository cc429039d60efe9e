// Stand-in for the Unity engine (UnityEngine): 2D colliders and Rigidbody2D; no simulation runs, shapes and bounds are computed for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4
    }

    /// <summary>A 2D body that is not simulated: it holds its velocity and settings; forces
    /// change the velocity, MovePosition moves the transform.</summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public RigidbodyConstraints2D constraints { get; set; } = RigidbodyConstraints2D.None;

        /// <summary>An impulse changes the velocity at once by force / mass (a mass of 1); a force
        /// acts for one physics step (Time.fixedDeltaTime).</summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            Vector2 change = force;
            if (mode == ForceMode2D.Force)
            {
                change *= Time.fixedDeltaTime;
            }
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
            {
                change.x = 0f;
            }
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
            {
                change.y = 0f;
            }
            velocity += change;
        }
    }

    /// <summary>Base of the 2D colliders: enabled, trigger flag, offset, and world bounds and
    /// point tests computed from the shape and the transform.</summary>
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        /// <summary>The world-space box around the shape.</summary>
        public Bounds bounds
        {
            get
            {
                List<Vector2> outline = GetWorldOutline();
                if (outline.Count == 0)
                {
                    return new Bounds(transform.TransformPoint(offset), Vector3.zero);
                }
                Vector3 z = new Vector3(0f, 0f, transform.position.z);
                Bounds result = new Bounds((Vector3)outline[0] + z, Vector3.zero);
                foreach (Vector2 point in outline)
                {
                    result.Encapsulate((Vector3)point + z);
                }
                return result;
            }
        }

        /// <summary>True when the world point lies inside the shape.</summary>
        public abstract bool OverlapPoint(Vector2 point);

        /// <summary>Points of the shape in world space whose box is the shape's box.</summary>
        protected abstract List<Vector2> GetWorldOutline();

        protected Vector2 WorldToLocal(Vector2 point)
        {
            Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return new Vector2(local.x, local.y);
        }

        protected Vector2 LocalToWorld(Vector2 point)
        {
            Vector3 world = transform.TransformPoint(new Vector3(point.x, point.y, 0f));
            return new Vector2(world.x, world.y);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 local = WorldToLocal(point) - offset;
            float halfX = Math.Abs(size.x) * 0.5f;
            float halfY = Math.Abs(size.y) * 0.5f;
            return Math.Abs(local.x) <= halfX && Math.Abs(local.y) <= halfY;
        }

        protected override List<Vector2> GetWorldOutline()
        {
            float halfX = Math.Abs(size.x) * 0.5f;
            float halfY = Math.Abs(size.y) * 0.5f;
            return new List<Vector2>
            {
                LocalToWorld(offset + new Vector2(-halfX, -halfY)),
                LocalToWorld(offset + new Vector2(halfX, -halfY)),
                LocalToWorld(offset + new Vector2(halfX, halfY)),
                LocalToWorld(offset + new Vector2(-halfX, halfY))
            };
        }
    }

    /// <summary>A circle whose world radius is radius times the larger of the x and y scales.</summary>
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        private float WorldRadius()
        {
            Vector3 scale = transform.lossyScale;
            return radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
        }

        private Vector2 WorldCenter()
        {
            return LocalToWorld(offset);
        }

        public override bool OverlapPoint(Vector2 point)
        {
            return (point - WorldCenter()).sqrMagnitude <= WorldRadius() * WorldRadius();
        }

        protected override List<Vector2> GetWorldOutline()
        {
            Vector2 center = WorldCenter();
            float r = WorldRadius();
            return new List<Vector2> { center + new Vector2(-r, -r), center + new Vector2(r, r) };
        }
    }
}
