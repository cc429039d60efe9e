// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform (hierarchy, local and world values).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Position, rotation and scale of a GameObject, and its place in the hierarchy. World values
    /// are computed through the parent chain.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        [NonSerialized]
        internal Transform m_parent;

        [NonSerialized]
        internal List<Transform> m_children = new List<Transform>();

        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        #region Hierarchy

        /// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        /// <summary>Moves under <paramref name="p"/> (null: to the root of its scene).</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this)
            {
                Debug.LogError("Cannot make a transform its own parent.");
                return;
            }
            for (Transform check = p; check != null; check = check.m_parent)
            {
                if (check == this)
                {
                    Debug.LogError("Cannot parent a transform to one of its own children.");
                    return;
                }
            }
            if ((object)p != null && p.m_isDestroyed)
            {
                p = null;
            }
            if (p == m_parent)
            {
                return;
            }

            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = m_gameObject.activeInHierarchy;

            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = p;
            if (p != null)
            {
                p.m_children.Add(this);
                Engine.SetSceneRecursive(m_gameObject, p.m_gameObject.m_scene);
            }

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = p != null ? p.lossyScale : Vector3.one;
                m_localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }

            bool isActive = m_gameObject.activeInHierarchy;
            if (wasActive != isActive)
            {
                Engine.HierarchyActivationChanged(m_gameObject, isActive);
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return m_children[index];
        }

        /// <summary>A child by name; a path "a/b" goes down several levels.</summary>
        public Transform Find(string n)
        {
            if (n == null)
            {
                return null;
            }
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.m_children)
                {
                    if (child.m_gameObject.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public int GetSiblingIndex()
        {
            if (m_parent != null)
            {
                return m_parent.m_children.IndexOf(this);
            }
            return Engine.RootSiblingIndex(m_gameObject);
        }

        public void SetAsLastSibling()
        {
            // A root transform is left where it is in this stub, unlike Unity, which also moves a
            // root object to the end of its scene's root order.
            if (m_parent == null)
            {
                return;
            }
            m_parent.m_children.Remove(this);
            m_parent.m_children.Add(this);
        }

        /// <summary>Enumerates the children (a copy, so the loop may reparent or destroy them).</summary>
        public IEnumerator GetEnumerator()
        {
            // Unlike Unity, whose enumerator reads the live child list by index as it goes, this
            // stub walks a copy taken at the start, so children added or moved during the loop are
            // not seen.
            return m_children.ToArray().GetEnumerator();
        }

        #endregion

        #region Local values

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = Quaternion.Normalize(value); }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        #endregion

        #region World values

        public Vector3 position
        {
            get { return m_parent != null ? m_parent.TransformPoint(m_localPosition) : m_localPosition; }
            set { m_localPosition = m_parent != null ? m_parent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return m_parent != null ? m_parent.rotation * m_localRotation : m_localRotation; }
            set
            {
                Quaternion world = Quaternion.Normalize(value);
                m_localRotation = m_parent != null ? Quaternion.Normalize(Quaternion.Inverse(m_parent.rotation) * world) : world;
            }
        }

        /// <summary>The world scale (the product of the local scales up the chain).</summary>
        public Vector3 lossyScale
        {
            get
            {
                if (m_parent == null)
                {
                    return m_localScale;
                }
                Vector3 parentScale = m_parent.lossyScale;
                return new Vector3(parentScale.x * m_localScale.x, parentScale.y * m_localScale.y, parentScale.z * m_localScale.z);
            }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        /// <summary>A point from this transform's local space to world space.</summary>
        public Vector3 TransformPoint(Vector3 localPoint)
        {
            Vector3 scaled = new Vector3(localPoint.x * m_localScale.x, localPoint.y * m_localScale.y, localPoint.z * m_localScale.z);
            Vector3 inParent = m_localPosition + m_localRotation * scaled;
            return m_parent != null ? m_parent.TransformPoint(inParent) : inParent;
        }

        /// <summary>A point from world space to this transform's local space.</summary>
        public Vector3 InverseTransformPoint(Vector3 worldPoint)
        {
            Vector3 inParent = m_parent != null ? m_parent.InverseTransformPoint(worldPoint) : worldPoint;
            Vector3 unrotated = Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition);
            return new Vector3(Divide(unrotated.x, m_localScale.x), Divide(unrotated.y, m_localScale.y), Divide(unrotated.z, m_localScale.z));
        }

        #endregion

        #region Movement

        /// <summary>Rotates by Euler angles in local space.</summary>
        public void Rotate(Vector3 eulers)
        {
            localRotation = m_localRotation * Quaternion.Euler(eulers);
        }

        /// <summary>Rotates by <paramref name="angle"/> degrees about an axis in local space.</summary>
        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
        }

        /// <summary>Rotates about a world axis through a world point, moving the position too.</summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion delta = Quaternion.AngleAxis(angle, axis);
            position = point + delta * (position - point);
            rotation = delta * rotation;
        }

        /// <summary>Turns so forward points at the target, up as close to world up as it can.</summary>
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 worldUp = Vector3.up;
            Vector3 forwardDirection = worldPosition - position;
            if (forwardDirection.sqrMagnitude < 1e-10f)
            {
                return;
            }
            rotation = LookRotation(forwardDirection.normalized, worldUp);
        }

        #endregion

        #region Helpers

        /// <summary>Copies the local values (Instantiate and the RectTransform swap use it).</summary>
        internal virtual void CopyPoseFrom(Transform other)
        {
            m_localPosition = other.m_localPosition;
            m_localRotation = other.m_localRotation;
            m_localScale = other.m_localScale;
        }

        private static float Divide(float value, float by)
        {
            return by == 0f ? 0f : value / by;
        }

        /// <summary>The rotation whose forward is <paramref name="f"/> (normalised) and whose up leans to <paramref name="upHint"/>.</summary>
        private static Quaternion LookRotation(Vector3 f, Vector3 upHint)
        {
            Vector3 r = Vector3.Cross(upHint, f);
            if (r.sqrMagnitude < 1e-10f)
            {
                // Looking straight along the up hint: any perpendicular right will do.
                r = Vector3.Cross(Math.Abs(f.x) < 0.9f ? Vector3.right : Vector3.forward, f);
            }
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);

            // Rotation matrix columns are right, up, forward.
            float m00 = r.x, m01 = u.x, m02 = f.x;
            float m10 = r.y, m11 = u.y, m12 = f.y;
            float m20 = r.z, m21 = u.z, m22 = f.z;
            float trace = m00 + m11 + m22;
            float qx, qy, qz, qw;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                qw = 0.25f * s;
                qx = (m21 - m12) / s;
                qy = (m02 - m20) / s;
                qz = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                qw = (m21 - m12) / s;
                qx = 0.25f * s;
                qy = (m01 + m10) / s;
                qz = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                qw = (m02 - m20) / s;
                qx = (m01 + m10) / s;
                qy = 0.25f * s;
                qz = (m12 + m21) / s;
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                qw = (m10 - m01) / s;
                qx = (m02 + m20) / s;
                qy = (m12 + m21) / s;
                qz = 0.25f * s;
            }
            return Quaternion.Normalize(new Quaternion(qx, qy, qz, qw));
        }

        #endregion
    }

    /// <summary>
    /// The Transform of a UI element: a rectangle placed by anchors (fractions of the parent's
    /// rectangle), a pivot, an anchored position and a size delta. anchoredPosition is the
    /// local position's x and y.
    /// </summary>
    public class RectTransform : Transform
    {
        /// <summary>
        /// Unity's Edge also has Left = 0, which this stub does not name; the value 0 still acts as
        /// the left edge in SetInsetAndSizeFromParentEdge, since only Top and Right count as from
        /// the end.
        /// </summary>
        public enum Edge
        {
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        internal Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_sizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin
        {
            get { return m_anchorMin; }
            set { m_anchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_anchorMax; }
            set { m_anchorMax = value; }
        }

        /// <summary>
        /// Read-only in this stub, unlike Unity, where pivot can also be set; here it changes only
        /// through CopyPoseFrom.
        /// </summary>
        public Vector2 pivot
        {
            get { return m_pivot; }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { m_sizeDelta = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_localPosition.x, m_localPosition.y); }
            set { m_localPosition = new Vector3(value.x, value.y, m_localPosition.z); }
        }

        /// <summary>Lower-left corner relative to the anchors.</summary>
        public Vector2 offsetMin
        {
            get
            {
                Vector2 position = anchoredPosition;
                return new Vector2(position.x - m_sizeDelta.x * m_pivot.x, position.y - m_sizeDelta.y * m_pivot.y);
            }
            set
            {
                Vector2 current = offsetMin;
                Vector2 change = new Vector2(value.x - current.x, value.y - current.y);
                m_sizeDelta = new Vector2(m_sizeDelta.x - change.x, m_sizeDelta.y - change.y);
                Vector2 position = anchoredPosition;
                anchoredPosition = new Vector2(position.x + change.x * (1f - m_pivot.x), position.y + change.y * (1f - m_pivot.y));
            }
        }

        /// <summary>Upper-right corner relative to the anchors.</summary>
        public Vector2 offsetMax
        {
            get
            {
                Vector2 position = anchoredPosition;
                return new Vector2(position.x + m_sizeDelta.x * (1f - m_pivot.x), position.y + m_sizeDelta.y * (1f - m_pivot.y));
            }
            set
            {
                Vector2 current = offsetMax;
                Vector2 change = new Vector2(value.x - current.x, value.y - current.y);
                m_sizeDelta = new Vector2(m_sizeDelta.x + change.x, m_sizeDelta.y + change.y);
                Vector2 position = anchoredPosition;
                anchoredPosition = new Vector2(position.x + change.x * m_pivot.x, position.y + change.y * m_pivot.y);
            }
        }

        /// <summary>The rectangle in local space: its size is the anchored part of the parent's plus sizeDelta.</summary>
        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentSize();
                float width = parentSize.x * (m_anchorMax.x - m_anchorMin.x) + m_sizeDelta.x;
                float height = parentSize.y * (m_anchorMax.y - m_anchorMin.y) + m_sizeDelta.y;
                return new Rect(-m_pivot.x * width, -m_pivot.y * height, width, height);
            }
        }

        /// <summary>Anchors to one edge of the parent, <paramref name="inset"/> from it, <paramref name="size"/> across.</summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool vertical = edge == Edge.Top || edge == Edge.Bottom;
            bool fromEnd = edge == Edge.Top || edge == Edge.Right;
            float anchor = fromEnd ? 1f : 0f;
            Vector2 position = anchoredPosition;
            if (vertical)
            {
                m_anchorMin = new Vector2(m_anchorMin.x, anchor);
                m_anchorMax = new Vector2(m_anchorMax.x, anchor);
                m_sizeDelta = new Vector2(m_sizeDelta.x, size);
                position.y = fromEnd ? -inset - size * (1f - m_pivot.y) : inset + size * m_pivot.y;
            }
            else
            {
                m_anchorMin = new Vector2(anchor, m_anchorMin.y);
                m_anchorMax = new Vector2(anchor, m_anchorMax.y);
                m_sizeDelta = new Vector2(size, m_sizeDelta.y);
                position.x = fromEnd ? -inset - size * (1f - m_pivot.x) : inset + size * m_pivot.x;
            }
            anchoredPosition = position;
        }

        internal override void CopyPoseFrom(Transform other)
        {
            base.CopyPoseFrom(other);
            RectTransform otherRect = other as RectTransform;
            if (otherRect != null)
            {
                m_anchorMin = otherRect.m_anchorMin;
                m_anchorMax = otherRect.m_anchorMax;
                m_sizeDelta = otherRect.m_sizeDelta;
                m_pivot = otherRect.m_pivot;
            }
        }

        private Vector2 ParentSize()
        {
            RectTransform parentRect = m_parent as RectTransform;
            if (parentRect == null)
            {
                return Vector2.zero;
            }
            Rect r = parentRect.rect;
            return new Vector2(r.width, r.height);
        }
    }

    /// <summary>An error raised by the engine.</summary>
    public class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }
    }
}
