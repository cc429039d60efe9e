/*
 * Abstract base view for player characters. It names the animations that loop and manages a
 * dust-trail particle that plays while running and stops on idle and on death. Awake calls
 * CreateFX, which takes the serialized override trail if one is assigned and otherwise
 * instantiates the default trail prefab under this transform. Initialise is an empty virtual hook
 * for subclasses.
 */
using CoreFramework;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public abstract class PlayerView : CharacterView
    {
        #region Private Properties & Variables

        private const string k_prefabPathDefaultTrail = "Prefabs/VFX/FX_DustTrail";

        /// <summary>
        /// Animation identifiers that LoopingAnimations reports as looping; any animation not
        /// listed here is treated as non-looping.
        /// </summary>
        private static readonly HashSet<string> k_loopingAnimations = new HashSet<string>
        {
            "Run",
            "Jump_Fall",
            "Celebrate_01",
            "Wall_Stick",
            "SlipperyGround",
            "Fail_Level"
        };

        [SerializeField]
        private ParticleSystem m_particleTrailOverride;

        #endregion

        #region Public Properties

        protected ParticleSystem m_particleTrail { get; private set; }

        #endregion

        #region View Overrides

        public override HashSet<string> LoopingAnimations { get { return k_loopingAnimations; } }

        #endregion

        #region Unity Methods

        protected virtual void Awake()
        {
            CreateFX();
        }

        #endregion

        #region Public Methods

        public override void TriggerIdle()
        {
            string idleAnimation = AnimationIdentifiers.GetRandomIdle();
            // Passes itself as the callback, so each time it fires a new random idle is chosen.
            TriggerAnimation(idleAnimation, TriggerIdle);
            m_particleTrail.Stop();
        }

        public override void TriggerRun()
        {
            TriggerAnimation("Run");
            m_particleTrail.Play();
        }

        /// <summary>
        /// Only stops the trail; the callback argument is ignored here.
        /// </summary>
        public override void TriggerDeath(Action callback = null)
        {
            m_particleTrail.Stop();
        }

        public virtual void Initialise()
        {
        }

        #endregion

        #region Private Methods

        protected virtual void CreateFX()
        {
            //create particle
            if (m_particleTrailOverride != null)
            {
                m_particleTrail = m_particleTrailOverride;
            }
            else
            {
                GameObject particleTrail = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathDefaultTrail, transform);
                m_particleTrail = particleTrail.GetComponentOrAssert<ParticleSystem>();
            }
        }

        #endregion
    }
}
