/*
 * Base controller that pairs a projectile view with a state machine of four states: Initialising,
 * Ready, Fired and Reloading. Initialise moves it to Ready and Fire moves it to Fired. A collision
 * or projectile expiry requests Reload, and Reloading then requests Idle. Leaving Reloading
 * returns the pooled object and calls the caller's reload callback. Subclasses change behaviour by
 * overriding the state hooks.
 */
using System;
using CoreFramework;
using MoreMountains.CorgiEngine;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace Goth
{
    public class ProjectileController : Entity
    {
        protected sealed class ProjectileControllerFSMDescriptor : FSMDescriptor
        {
            public enum State
            {
                Initialising,
                Ready,
                Fired,
                Reloading
            }

            public enum Action
            {
                Initialise,
                Idle,
                Fire,
                Reload
            }

            public ProjectileControllerFSMDescriptor()
            {
                // Only four transitions are registered; Fire is listed only from Ready, which
                // matches the guard in Fire.
                AddTransitionInfo(Action.Idle, State.Initialising, State.Ready);
                AddTransitionInfo(Action.Idle, State.Reloading, State.Ready);
                AddTransitionInfo(Action.Fire, State.Ready, State.Fired);
                AddTransitionInfo(Action.Reload, State.Fired, State.Reloading);
            }
        }

        /// <summary>
        /// A negative x scale mirrors the view for left-facing shots.
        /// </summary>
        readonly Vector3 k_faceLeftScale = new Vector3(-1, 1, 1);
        readonly Vector3 k_faceRightScale = new Vector3(1, 1, 1);

        /// <summary>
        /// Layers a base projectile can hit; CheckCollision also excludes the firing character's
        /// own layer.
        /// </summary>
        readonly List<string> k_collisionLayerNames = new List<string> { "Player" , "Enemies", "Platforms" , "LevelBounds" };

        protected FSM<ProjectileControllerFSMDescriptor> m_fsm = null;
        protected PooledItem m_pooledItem = null;
        protected Projectile m_projectile = null;
        /// <summary>
        /// Caller callback, set for each shot by Fire and invoked when the projectile leaves
        /// Reloading.
        /// </summary>
        protected Action m_reloadDelegate = null;

        protected Vector3 m_spawnPosition = Vector3.zero;
        protected LayerMask m_collisionMask = 0;

        protected AnalyticsService m_analyticsService = null;

        public ProjectileController(LocalDirector localDirector, ProjectileView view) : base(localDirector)
        {
            m_view = view;

            m_fsm = new FSM<ProjectileControllerFSMDescriptor>();
            m_fsm.AddStateBinding(ProjectileControllerFSMDescriptor.State.Initialising, StartInitialisedState);
            m_fsm.AddStateBinding(ProjectileControllerFSMDescriptor.State.Ready, StartReadyState);
            m_fsm.AddStateBinding(ProjectileControllerFSMDescriptor.State.Fired, StartFiredState, UpdateFiredState, StopFiredState);
            m_fsm.AddStateBinding(ProjectileControllerFSMDescriptor.State.Reloading, StartReloadingState, UpdateReloadingState, StopReloadingState);
            m_fsm.Start(ProjectileControllerFSMDescriptor.State.Initialising);
        }

        public ProjectileView m_view { get; protected set; }

        protected Character m_character { get; private set; }

        public virtual void Initialise(PooledItem pooledItem, Character character)
        {
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();

            m_pooledItem = pooledItem;
            m_character = character;

            m_projectile = m_view.gameObject.GetComponent<Projectile>();

            int l_maxLayers = k_collisionLayerNames.Count;
            for (int i = 0; i < l_maxLayers; i++)
            {
                // Sets one bit per named layer; for example, layer index 8 sets the bit with value
                // 256. Calling Initialise again ORs in the same bits, so the mask stays unchanged.
                m_collisionMask |= (1 << LayerMask.NameToLayer(k_collisionLayerNames[i]));
            }

            // Moves Initialising to Ready, so the projectile can be fired after this call.
            m_fsm.ExecuteAction(ProjectileControllerFSMDescriptor.Action.Idle);
        }

        public void Fire(Vector3 spawnPosition, Action reloadCallback = null)
        {
            // A shot requested while the projectile is out or returning is dropped, and its
            // callback and position are not stored.
            if (m_fsm.GetCurrentState() != (int)ProjectileControllerFSMDescriptor.State.Ready)
                return;

            m_reloadDelegate = reloadCallback;
            m_spawnPosition = spawnPosition;
            m_fsm.ExecuteAction(ProjectileControllerFSMDescriptor.Action.Fire);
        }

        public override void EntityUpdate()
        {
            m_fsm.UpdateFSM();
        }

        protected virtual void StartInitialisedState()
        {
        }

        protected virtual void StartReadyState()
        {
        }

        protected virtual void StartFiredState()
        {
            // Don't check for collisions until the projectile has been fired
            m_view.OnTriggered += OnTriggerEnter2D;

            SetFaceDirection(m_character.IsFacingRight);
            m_analyticsService.IncreaseParamCount("projectilesUsed", 1);

            if (m_projectile != null)
            {
                // If the view has a Projectile component, its expiry ends the shot the same way a
                // collision does.
                m_projectile.OnExpired += OnProjectileExpired;
            }
        }

        protected virtual void UpdateFiredState()
        {
        }

        protected virtual void StopFiredState()
        {
            // Mirrors the subscriptions made on entering Fired, so a pooled view carries no stale
            // handlers into its next shot.
            m_view.OnTriggered -= OnTriggerEnter2D;

            if (m_projectile != null)
            {
                m_projectile.OnExpired -= OnProjectileExpired;
            }
        }

        protected virtual void StartReloadingState()
        {
        }

        protected virtual void UpdateReloadingState()
        {
            // The base has nothing to wait for, so its Reloading update moves straight to Ready.
            m_fsm.ExecuteAction(ProjectileControllerFSMDescriptor.Action.Idle);
        }

        protected virtual void StopReloadingState()
        {
            // Deactivates the object before returning it to the pool; the callback runs last, once
            // the item is back.
            m_pooledItem.m_gameObject.SetActive(false);
            m_pooledItem.ReturnToPool();

            m_reloadDelegate.SafeInvoke();
        }

        protected void SetFaceDirection(bool isFacingRight)
        {
            if (isFacingRight)
                m_view.transform.localScale = k_faceRightScale;
            else
                m_view.transform.localScale = k_faceLeftScale;
        }

        protected virtual void OnProjectileExpired()
        {
            m_fsm.ExecuteAction(ProjectileControllerFSMDescriptor.Action.Reload);
        }

        protected virtual void OnTriggerEnter2D(Collider2D collision)
        {
            if (CheckCollision(collision))
            {
                // Only qualifying layers end the shot; the base stays in Fired on anything else.
                m_fsm.ExecuteAction(ProjectileControllerFSMDescriptor.Action.Reload);
            }
        }

        private bool CheckCollision(Collider2D collision)
        {
            bool l_isCollidedObject = false;

            int objectLayerMask = collision.gameObject.layer;
            // Shift binds tighter than &, so this tests the object's layer bit against the mask;
            // for example, layer 8 gives 256 & mask.
            bool isValidLayer = (1 << objectLayerMask & m_collisionMask) != 0;
            if (isValidLayer)
            {
                int sourceObjectLayerMask = m_character.gameObject.layer;
                // Hits on the firing character's own layer are ignored, so a shot does not stop on
                // its shooter's layer.
                l_isCollidedObject = objectLayerMask != sourceObjectLayerMask;
            }

            return l_isCollidedObject;
        }
    }
}
