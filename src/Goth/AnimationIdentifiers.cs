/*
 * Gathers animation names, the empty-animation settings and the track priority levels as shared
 * constants, and picks one idle animation at random.
 */
using UnityEngine;

namespace Goth
{
    public static class AnimationIdentifiers
    {
        public const string k_emptyAnimationName = "<empty>";
        public const float k_emptyTransitionDuration = 0.15f;

        /// <summary>
        /// Track priorities go from low 0 up to high 2.
        /// </summary>
        public const int k_animationTrackPriorityLow = 0;
        public const int k_animationTrackPriorityMed = 1;
        public const int k_animationTrackPriorityHigh = 2;

        public const string k_idle_01 = "Idle_01";
        public const string k_idle_02 = "Idle_02";
        public const string k_idle_03 = "Idle_03";
        /// <summary>
        /// GetRandomIdle indexes into these three idle names, so a name added here can be picked at
        /// random with no other change.
        /// </summary>
        private static readonly string[] k_idleAnims = { k_idle_01, k_idle_02, k_idle_03 };

        public const string k_attack = "Attack";
        public const string k_die = "Destroyed";
        public const string k_run = "Run";
        public const string k_jumpTakeOff = "Jump_TakeOff";
        public const string k_jumpDoubleJump = "Jump_Double";
        public const string k_jumpFall = "Jump_Fall";
        public const string k_jumpLand = "Jump_Land";
        public const string k_celebrate_01 = "Celebrate_01";
        public const string k_failLevel = "Fail_Level";
        public const string k_slipperyGround = "SlipperyGround";
        public const string k_hurt = "Hurt";
        public const string k_wallStick = "Wall_Stick";
        public const string k_wallJump = "Wall_Jump";
        public const string k_fireWeapon = "Projectile";
        public const string k_fireWeaponFromIdle = "Projectile_FromIdle";
        public const string k_activated = "Activated";
        public const string k_notActive = "NotActive";

        public static string GetRandomIdle()
        {
            // Unity's integer Random.Range leaves out the upper bound, so with three entries the
            // index is 0, 1 or 2 and stays inside the array.
            int randomIdleIndex = Random.Range(0, k_idleAnims.Length);
            return k_idleAnims[randomIdleIndex];
        }
    }
}
