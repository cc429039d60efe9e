// Stand-in for the MoreMountains Tools library (MoreMountains.Tools): the frames-per-second counter component.
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// Counts frames while enabled and keeps the frame rate measured over the last update interval.
    /// </summary>
    public class FPSCounter : MonoBehaviour
    {
        /// the length, in seconds, of each measuring interval
        public float UpdateInterval = 0.3f;

        /// the frame rate measured over the last complete interval
        public float FPS { get; protected set; }

        protected int _framesAccumulated;
        protected float _timeLeft;
        protected float _timeAccumulated;

        protected virtual void Start()
        {
            _timeLeft = UpdateInterval;
        }

        protected virtual void Update()
        {
            _framesAccumulated++;
            _timeLeft -= Time.unscaledDeltaTime;
            _timeAccumulated += Time.unscaledDeltaTime;

            if (_timeLeft <= 0f)
            {
                FPS = _timeAccumulated > 0f ? _framesAccumulated / _timeAccumulated : 0f;
                _framesAccumulated = 0;
                _timeAccumulated = 0f;
                _timeLeft = UpdateInterval;
            }
        }
    }
}
