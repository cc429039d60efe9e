/*
 * View for an enemy that stays hidden until alerted. Start hides it through TriggerInactive, and a
 * Player-tagged collider entering the alert area raises OnAlerted. TriggerAwake then reveals the
 * body and plays Alerted followed by the looping Alerted_Idle. Its serialized components are
 * exposed so the controller can drive following, stomping and damage.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth {
    public sealed class ChasingEnemyView : EnemyView {
        const string k_animationAlerted = "Alerted";
        const string k_animationAlertedIdle = "Alerted_Idle";

        /// <summary>
        /// Replaces the base looping set so that Alerted_Idle also loops, alongside Idle_01 and
        /// Run.
        /// </summary>
        static readonly HashSet<string> k_loopingAnimations = new HashSet<string> {
        "Idle_01",
        "Run",
        "Alerted_Idle"
    };

        [SerializeField] GameObject m_prefabDecoyChaser;
        [SerializeField] AIFollow m_followComponent;
        [SerializeField] Stompable m_stompableComponent;
        [SerializeField] Character m_character;

        [SerializeField] ParticleSystem m_revealParticle;
        [SerializeField] ParticleSystem m_deathParticle;

        [SerializeField] GameObject m_viewContainer;
        [SerializeField] GameObject m_bodyObject;
        [SerializeField] DamageOnTouch m_damageOnTouchComponent;

        public event Action OnAlerted;

        public override HashSet<string> LoopingAnimations => k_loopingAnimations;

        public GameObject PrefabDecoyChaser => m_prefabDecoyChaser;
        public AIFollow FollowComponent => m_followComponent;
        public Stompable StompableComponent => m_stompableComponent;
        public DamageOnTouch DamageComponent => m_damageOnTouchComponent;
        public ParticleSystem DeathParticle => m_deathParticle;

        void Awake() {
        }

        protected override void Start() {
            base.Start();
            TriggerInactive();
        }

        public void OnAlertAreaEntered(Collider2D collision) {
            // Colliders without the Player tag are ignored, so other objects entering the area
            // never alert the enemy.
            if (!collision.CompareTag("Player")) return;
            OnAlerted.SafeInvoke();
        }

        public void TriggerInactive() {
            m_revealParticle.Play();
            // Resetting the local position and facing returns the view to its starting pose under
            // its parent before it is hidden.
            transform.localPosition = Vector3.zero;
            m_character.Face(m_character.InitialFacingDirection);
            m_viewContainer.SetActive(false);
            m_bodyObject.SetActive(false);
        }

        public void TriggerAwake() {
            m_viewContainer.SetActive(true);
            m_bodyObject.SetActive(true);
            m_revealParticle.Play();
            TriggerAnimation(k_animationAlerted, null, 0);
            // Alerted plays first, and Alerted_Idle is then added with AddAnimation; Alerted_Idle
            // belongs to this view's looping set.
            AddAnimation(k_animationAlertedIdle, null, 0);
        }
    }
}
