// Stand-in for the Spine runtime (Spine, Spine.Unity): SkeletonAnimation, SkeletonDataAsset and MeshGenerator.
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>
    /// Skeleton data asset. No exported data exists here: its SkeletonData knows every animation
    /// by name (see SkeletonData.FindAnimation).
    /// </summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        private SkeletonData m_skeletonData;

        /// <summary>The asset's skeleton data, made on first request and the same afterwards.</summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (m_skeletonData == null)
            {
                m_skeletonData = new SkeletonData();
            }
            return m_skeletonData;
        }
    }

    /// <summary>Builds a skeleton's mesh; nothing is drawn here.</summary>
    public class MeshGenerator
    {
    }

    /// <summary>
    /// A skeleton with an AnimationState. Its Update advances the state by the scaled frame time
    /// times timeScale (0 pauses it). The skeleton, the state and, when none is assigned, a data
    /// asset exist from the moment the component is made, so the public fields can be used at once.
    /// </summary>
    public class SkeletonAnimation : MonoBehaviour, IAnimationStateComponent
    {
        public SkeletonDataAsset skeletonDataAsset;

        [System.NonSerialized]
        public Skeleton skeleton;

        [System.NonSerialized]
        public AnimationState state;

        /// <summary>Multiplies the time the animations advance by.</summary>
        public float timeScale = 1f;

        // The data the skeleton and state were made from.
        [System.NonSerialized]
        private SkeletonData m_stateData;

        public SkeletonAnimation()
        {
            Initialize(false);
        }

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        /// <summary>Name of the animation current on track 0, or null when the track is empty.</summary>
        public string AnimationName
        {
            get
            {
                if (state == null)
                {
                    return null;
                }
                TrackEntry entry = state.GetCurrent(0);
                return entry == null ? null : entry.Animation.Name;
            }
        }

        /// <summary>Makes the skeleton and the state from the data asset (again when overwrite).</summary>
        public void Initialize(bool overwrite)
        {
            if (state != null && skeleton != null && !overwrite)
            {
                return;
            }
            if (ReferenceEquals(skeletonDataAsset, null))
            {
                skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            }
            SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
            skeleton = new Skeleton();
            state = new AnimationState(data);
            m_stateData = data;
        }

        /// <summary>Empties every track of the state.</summary>
        public void ClearState()
        {
            if (state != null)
            {
                state.ClearTracks();
            }
        }

        /// <summary>A copy (Instantiate) gets the original's data asset after construction: rebuild from it.</summary>
        private void Awake()
        {
            bool assetChanged = skeletonDataAsset != null && skeletonDataAsset.GetSkeletonData(false) != m_stateData;
            Initialize(assetChanged);
        }

        private void Update()
        {
            if (state == null)
            {
                return;
            }
            state.Update(Time.deltaTime * timeScale);
        }
    }
}
