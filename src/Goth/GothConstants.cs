namespace Goth
{
    public static class GothConstants
    {
        /// <summary>Vertical offset used when calculating platform positions from collider bounds to
        /// account for the thickness of the collider border.</summary>
        public const float k_platformColliderOffset = 0.15625f;

        /// <summary>
        /// Frames per second the game asks for.
        /// </summary>
        public const int k_targetFrameRate = 30;
        /// <summary>
        /// Shown in place of a number when an amount has no limit.
        /// </summary>
        public const string k_keyInfinite = "∞";

        public const string k_termsOfUseURL = "https://publisher.example/terms_of_use_none_multiview.html";
        public const string k_privacyPolicyURL = "https://publisher.example/privacy_policy_none_multiview.html";
    }
}
