/*
 * Shows the mesh only during one window of a repeating cycle. A timer wraps at TotalAnimationTime,
 * and the renderer is enabled while the timer lies in [StartTime, StartTime + Duration).
 */
using UnityEngine;

namespace Tiled2Unity
{
    public class TileAnimator : MonoBehaviour
    {
        public float StartTime = -1.0f;
        public float Duration = -1.0f;
        public float TotalAnimationTime = -1.0f;

        private float timer = 0.0f;
        private MeshRenderer meshRenderer = null;

        void Awake()
        {
            this.meshRenderer = this.GetComponent<MeshRenderer>();
        }

        void Start()
        {
            this.timer = 0.0f;
        }

        void Update()
        {
            this.timer += Time.deltaTime;
            while (this.timer > this.TotalAnimationTime)
            {
                this.timer -= this.TotalAnimationTime;
            }

            // Example: with total 1, start 0.25 and duration 0.25, the tile shows from 0.25 up to
            // 0.5 of each second.
            this.meshRenderer.enabled = (this.timer >= this.StartTime && this.timer < (this.StartTime + this.Duration));
        }
    }
}
