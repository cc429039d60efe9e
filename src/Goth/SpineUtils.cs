using Spine;
using Spine.Unity;

namespace Goth
{
    /// <summary>
    /// Helpers for Spine skeletons, callable as extension methods or statically.
    /// </summary>
    public static class SpineUtils
    {
        /// <summary>
        /// True when the skeleton's data has an animation with that exact name, so it can be set
        /// on a track; false for a missing skeleton, data asset or name.
        /// </summary>
        public static bool HasAnimation(this SkeletonAnimation skeletonAnimation, string animationName)
        {
            if (skeletonAnimation == null || string.IsNullOrEmpty(animationName) || skeletonAnimation.skeletonDataAsset == null)
            {
                return false;
            }

            SkeletonData skeletonData = skeletonAnimation.skeletonDataAsset.GetSkeletonData(true);
            return skeletonData != null && skeletonData.FindAnimation(animationName) != null;
        }
    }
}
