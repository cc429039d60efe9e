// Stand-in for the MoreMountains Tools library (MoreMountains.Tools): a component that moves its object along a list of points.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// One point of a path, relative to the object's position when the path starts.
    /// </summary>
    [Serializable]
    public class PathMovementElement
    {
        public Vector3 PathElementPosition;
    }

    /// <summary>
    /// Moves the object along PathElements at MovementSpeed units per second, with no physics. The
    /// points are offsets from where the object stood when Initialization ran.
    /// </summary>
    public class PathMovement : MonoBehaviour
    {
        /// what happens at the ends of the path
        public enum CycleOptions
        {
            BackAndForth,
            Loop,
            OnlyOnce
        }

        public CycleOptions CycleOption = CycleOptions.BackAndForth;
        public List<PathMovementElement> PathElements = new List<PathMovementElement>();
        /// units per second
        public float MovementSpeed = 1f;
        /// the index of the point the object heads for
        public int CurrentIndex { get; protected set; }

        protected Vector3 _originalTransformPosition;
        protected bool _initialized;
        protected bool _canMove = true;
        protected int _direction = 1;
        protected bool _endReached;

        protected virtual void Start()
        {
            Initialization();
        }

        /// <summary>
        /// Records the origin of the path and heads for its first point.
        /// </summary>
        public virtual void Initialization()
        {
            _originalTransformPosition = transform.position;
            CurrentIndex = 0;
            _direction = 1;
            _endReached = false;
            _initialized = true;
        }

        protected virtual void Update()
        {
            if (!_initialized || !_canMove || _endReached || PathElements == null || PathElements.Count == 0)
            {
                return;
            }

            if (CurrentIndex < 0 || CurrentIndex >= PathElements.Count)
            {
                CurrentIndex = 0;
            }

            Vector3 target = _originalTransformPosition + PathElements[CurrentIndex].PathElementPosition;
            transform.position = Vector3.MoveTowards(transform.position, target, MovementSpeed * Time.deltaTime);

            if ((transform.position - target).sqrMagnitude < 0.0001f)
            {
                NextPoint();
            }
        }

        /// <summary>
        /// Picks the next point following CycleOption.
        /// </summary>
        protected virtual void NextPoint()
        {
            int count = PathElements.Count;
            if (count <= 1)
            {
                _endReached = CycleOption == CycleOptions.OnlyOnce;
                return;
            }

            switch (CycleOption)
            {
                case CycleOptions.Loop:
                    CurrentIndex = (CurrentIndex + 1) % count;
                    break;

                case CycleOptions.OnlyOnce:
                    if (CurrentIndex + 1 >= count)
                    {
                        _endReached = true;
                    }
                    else
                    {
                        CurrentIndex++;
                    }
                    break;

                default:
                    // Back and forth: 0, 1, 2, 1, 0, 1...
                    if (CurrentIndex + _direction >= count || CurrentIndex + _direction < 0)
                    {
                        _direction = -_direction;
                    }
                    CurrentIndex += _direction;
                    break;
            }
        }
    }
}
