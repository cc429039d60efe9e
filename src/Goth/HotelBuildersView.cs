/*
 * Controls the builder character's Spine animation and effects. Awake looks up the idle and
 * building animations, Initialise stores the idle position and subscribes to Spine animation
 * events, and Dispose unsubscribes. TriggerIdle and TriggerBuilding switch the looping animation,
 * position and scale. Spine events that carry a string are played as 2D sounds.
 */
namespace Goth
{
	using CoreFramework;
	using System.Collections.Generic;
	using Spine;
    using Spine.Unity;
	using UnityEngine;

    public sealed class HotelBuildersView : MonoBehaviour
    {
        public const float k_sideDecorOffset = 2.1f;

        const string k_keyAnimationIdle = "Lobby_Idle";
        const string k_keyAnimationBuilding = "Build_Timer";

        readonly Vector3 k_scaleIdle = new Vector3(1.2f, 1.2f, 1f);
        readonly Vector3 k_scaleBuilding = new Vector3(1f, 1f, 1f);

        [SerializeField]
        SkeletonAnimation m_skeletonAnimation;

        [SerializeField]
        List<ParticleSystem> m_particleIdle = new List<ParticleSystem>();

        [SerializeField]
        ParticleSystem m_particleReveal;

        Spine.Animation m_animationIdle;
        Spine.Animation m_animationBuilding;
        Vector3 m_idlePosition;

        GothAudioService m_audioServiceInstance;
        /// <summary>
        /// The service is resolved on first use and cached. The as-cast yields null when the
        /// registered service is a different AudioService type, and in that case the lookup repeats
        /// on the next access.
        /// </summary>
        GothAudioService m_audioService 
        { 
            get
            {
                if(m_audioServiceInstance == null)
                {
                    m_audioServiceInstance = GlobalDirector.Service<AudioService>() as GothAudioService;
                } 
                return m_audioServiceInstance;
            }
        }
        
        void Awake()
		{
            m_animationIdle = m_skeletonAnimation.skeletonDataAsset.GetSkeletonData(false).FindAnimation(k_keyAnimationIdle);
            m_animationBuilding = m_skeletonAnimation.skeletonDataAsset.GetSkeletonData(false).FindAnimation(k_keyAnimationBuilding);
        }

        public void Initialise(Vector3 idlePosition)
		{
            m_idlePosition = idlePosition;
            // Must be paired with Dispose, which removes this same handler from the animation
            // state.
            m_skeletonAnimation.state.Event += OnEvent;
        }

        public void Dispose()
		{
            m_skeletonAnimation.state.Event -= OnEvent;
        }

        public void TriggerIdle()
		{
            m_skeletonAnimation.state.SetAnimation(0, m_animationIdle, true);
            transform.localPosition = m_idlePosition;
            transform.localScale = k_scaleIdle;
        }

        public void TriggerBuilding(Vector3 targetPosition, bool initialising)
		{
            m_skeletonAnimation.state.SetAnimation(0, m_animationBuilding, true);
            transform.localPosition = targetPosition;
            transform.localScale = k_scaleBuilding;

            if (!initialising) // no animation if retrying room
            {
                m_particleReveal.Play();
            }

            // Simulating a full duration before playing makes the idle particles appear already
            // running, rather than starting empty.
            foreach (ParticleSystem ps in m_particleIdle)
            {
                ps.Simulate(ps.main.duration);
                ps.Play();
            }
        }

        void OnEvent(TrackEntry entry, Spine.Event e)
        {
            // Only events whose data carries a non-empty string trigger a sound, and that string
            // is passed as the sound key.
            if (!string.IsNullOrEmpty(e.Data.String))
            {
                m_audioService.Play2DSound(e.Data.String);
            }
        }
    }
}
