/*
 * Runs an enemy that appears, shoots and hides on timers, driven by a small state machine.
 * Construction caches the view, loads weapon data, places the fire point, sets facing and starts
 * the FSM. EntityUpdate then ticks the current state. Each state's start method sets an absolute
 * deadline in m_currWaitTime plus the action to run when it passes, giving the cycle InitialDelay,
 * Visible, Shooting, Hidden and back to Visible. While hidden, trigger-box listeners clear
 * m_canShow if the player is inside, which holds the enemy hidden until the player leaves.
 */
using UnityEngine;
using CoreFramework;
using FPTools;
using MoreMountains.CorgiEngine;
using Spine;

namespace Goth
{
    public sealed class ShootingEnemyController : EnemyController
    {
        //Constants
        private const string k_weaponAttachmentName = "WeaponAttachment";
        /// <summary>
        /// Spine event string that makes the weapon fire.
        /// </summary>
        private const string k_fire = "Fire";
        /// <summary>
        /// Indices into the spawn data's wait timers; the array needs at least three entries.
        /// </summary>
        private const int k_hiddenIndex = 0;
        private const int k_preShootIndex = 1;
        private const int k_postShootIndex = 2;

        //Definitions
        private FSM<ShootingEnemyControllerFSMDescriptor> m_fsm;
        private ShootingEnemyView m_view;
        private ShootingEnemyControllerFSMDescriptor.Action m_nextAction;

        private float m_hiddenWaitTime;
        private float m_preShootWaitTime;
        private float m_postShootWaitTime;
        /// <summary>
        /// Absolute time, in Time.time seconds, at which m_nextAction runs.
        /// </summary>
        private float m_currWaitTime;
        private int m_playerLayerMask;
        /// <summary>
        /// False while the player is inside the trigger box during the hidden phase, which blocks
        /// the next appearance.
        /// </summary>
        private bool m_canShow;

        private GothHandleWeapon m_handleWeapon;

        public ShootingEnemyController(LocalDirector localDirector, LevelController levelController, EnemyView view, EnemyModel model, Character character, EnemyData data, EnemySpawnImportData importData) :
            base(localDirector, levelController, view, model, character, data, importData)
        {
            //Cache stuff
            m_view = (ShootingEnemyView)view;
            m_view.Initialise();

            // The first deadline is the spawn's initial delay counted from construction: at
            // Time.time 10 with a delay of 2, the enemy can first appear after 12.
            m_currWaitTime = Time.time + importData.m_initialDelay;
            m_hiddenWaitTime = importData.m_waitTimers[k_hiddenIndex];
            m_preShootWaitTime = importData.m_waitTimers[k_preShootIndex];
            m_postShootWaitTime = importData.m_waitTimers[k_postShootIndex];

            m_handleWeapon = m_view.GetComponentOrAssert<GothHandleWeapon>();

            //Weapon attachment
            if (data.m_weaponAttachmentName != string.Empty)
            {
                GameObject weaponAttachment = m_view.FindChildByName(data.m_weaponAttachmentName);
                // The fire point is a new child of the view, placed at the named child's position
                // with no rotation. It copies that position once and does not follow the named
                // child if it later moves relative to the view.
                Transform fireAttachment = new GameObject(k_weaponAttachmentName).transform;
                fireAttachment.SetParent(m_view.transform);
                fireAttachment.rotation = Quaternion.identity;
                fireAttachment.position = weaponAttachment.transform.position;
                m_handleWeapon.WeaponAttachment = fireAttachment;
            }

            //Weapon data
            WeaponDataLoader weaponDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<WeaponData>() as WeaponDataLoader;
            // Weapon stats come from the weapon metadata, keyed by the weapon name in the enemy
            // data.
            WeaponData itemData = weaponDataLoader.GetItem(data.m_weapon);

            m_handleWeapon.Initialise(localDirector, itemData);

            //Facing direction
            switch (importData.m_direction)
            {
                case Direction.Left:
                    m_view.Character.Face(Character.FacingDirections.Left);
                    break;

                case Direction.Right:
                    m_view.Character.Face(Character.FacingDirections.Right);
                    break;

                default:
                    Debug.LogErrorFormat("Invalid facing direction: {0}", importData.m_direction);
                    break;
            }

            //FSM
            m_fsm = new FSM<ShootingEnemyControllerFSMDescriptor>();

            m_fsm.AddStateBinding(ShootingEnemyControllerFSMDescriptor.State.Initialising, StartInitialisedState, null, null);
            m_fsm.AddStateBinding(ShootingEnemyControllerFSMDescriptor.State.InitialDelay, StartInitialDelayState, UpdateInitialDelayState, null);
            m_fsm.AddStateBinding(ShootingEnemyControllerFSMDescriptor.State.Visible, StartAppearingState, UpdateVisibleState, null);
            m_fsm.AddStateBinding(ShootingEnemyControllerFSMDescriptor.State.Hidden, StartDisappearingState, UpdateHiddenState, null);
            m_fsm.AddStateBinding(ShootingEnemyControllerFSMDescriptor.State.Shooting, StartShootingState, UpdateShootState, null);

            // StartInitialisedState is bound to this state and moves on to InitialDelay at once.
            m_fsm.Start(ShootingEnemyControllerFSMDescriptor.State.Initialising);
        }

        public override void EntityUpdate()
        {
            m_fsm.UpdateFSM();
        }

        public override void OnEntityDispose()
        {
            if (m_view != null)
            {
                m_view.OnSpineEvent -= OnSpineEvent;
                // Destroying the view component and clearing the reference turns a second dispose
                // call into a no-op.
                Object.Destroy(m_view);
                m_view = null;
            }
        }

        protected override void OnRevive()
        {
            base.OnRevive();

            //Ignore the revive if hidden - else it will start then to reappear
            if (!m_fsm.IsInState(ShootingEnemyControllerFSMDescriptor.State.Hidden) && !m_fsm.IsInState(ShootingEnemyControllerFSMDescriptor.State.InitialDelay))
            {
                // Hide is listed only from Visible or Shooting, so a revive sends a shown enemy
                // back into hiding and restarts the cycle.
                m_fsm.ExecuteAction(ShootingEnemyControllerFSMDescriptor.Action.Hide);
            }
        }

        private void StartInitialisedState()
        {
            m_canShow = true;
            // NameToLayer gives a layer index, which is shifted into a single-bit mask; layer 8
            // gives 256.
            m_playerLayerMask = 1 << LayerMask.NameToLayer("Player");

            //Skip straight to appear or hidden but register the delay so we can cut the wait if the player enters the trigger box
            m_fsm.ExecuteAction(ShootingEnemyControllerFSMDescriptor.Action.InitialDelay);
        }

        private void StartInitialDelayState()
        {
            m_view.TriggerInsideBox();

            // No trigger listeners are registered at this point, so m_canShow stays true for the
            // whole initial delay.
            m_nextAction = ShootingEnemyControllerFSMDescriptor.Action.Appear;
        }

        private void UpdateInitialDelayState()
        {
            UpdateWaitTimer();
        }

        /// <summary>
        /// Does nothing until the deadline passes. It then runs m_nextAction if the player is not
        /// blocking; otherwise it pushes a pending appearance back by a full hidden wait. For
        /// example, with a hidden wait of 3 and the player still in the box at time 20, the
        /// deadline moves to 23.
        /// </summary>
        private void UpdateWaitTimer()
        {
            if (m_currWaitTime < Time.time)
            {
                if (m_canShow)
                {
                    m_fsm.ExecuteAction(m_nextAction);
                }
                //If the player opens the door make sure we keep waiting while he is in the box collider, otherwise the enemy won't show because the transition timer only works one way
                else if (m_nextAction == ShootingEnemyControllerFSMDescriptor.Action.Appear)
                {
                    m_currWaitTime = Time.time + m_hiddenWaitTime;
                }
            }
        }

        private void StartAppearingState()
        {
            //Deregister shoot box collisions
            DeregisterBoxCollisions();

            // Removing the listeners here pairs with the registration after each disappearance, so
            // they do not stack across cycles. While visible, the player cannot block the shot;
            // m_canShow is true here because Appear only runs when it is.
            m_currWaitTime = Time.time + m_preShootWaitTime;
            m_nextAction = ShootingEnemyControllerFSMDescriptor.Action.Shoot;

            m_view.Appear();
        }

        public void UpdateVisibleState()
        {
            UpdateWaitTimer();
        }

        private void StartDisappearingState()
        {
            m_currWaitTime = Time.time + m_hiddenWaitTime;
            m_nextAction = ShootingEnemyControllerFSMDescriptor.Action.Appear;

            // Box listeners are registered only in the callback passed to Disappear, so the player
            // can hold the enemy hidden only from that point on.
            m_view.Disappear(() =>
            {
                m_view.TriggerInsideBox();

                //Register shoot box collisions
                RegisterBoxCollisions();
            });
        }

        public void UpdateHiddenState()
        {
            UpdateWaitTimer();
        }

        private void StartShootingState()
        {
            //Audio
            Vector3 pos = m_view.transform.position;
            pos.z = 0f;
            m_audioService.Play3DSound("SmokePuffSfx", pos);

            m_currWaitTime = Time.time + m_postShootWaitTime;
            m_nextAction = ShootingEnemyControllerFSMDescriptor.Action.Hide;

            // The weapon fires from the Fire Spine event handled in OnSpineEvent; this callback
            // only returns the view to idle.
            m_view.Shoot(() =>
            {
                m_view.TriggerIdle();
            });
        }

        public void UpdateShootState()
        {
            UpdateWaitTimer();
        }

        #region Box collisions

        private void RegisterBoxCollisions()
        {
            CollisionComponent collider = m_view.CollisionComponent;
            collider.OnEnterTrigger.AddListener(OnBoxCollisionEnter);
            // Stay is routed to the enter handler, so a player already inside the box when
            // listening starts still blocks the enemy.
            collider.OnStayTrigger.AddListener(OnBoxCollisionEnter);
            collider.OnExitTrigger.AddListener(OnBoxCollisionExit);
        }

        private void DeregisterBoxCollisions()
        {
            CollisionComponent collider = m_view.CollisionComponent;
            collider.OnEnterTrigger.RemoveListener(OnBoxCollisionEnter);
            collider.OnStayTrigger.RemoveListener(OnBoxCollisionEnter);
            collider.OnExitTrigger.RemoveListener(OnBoxCollisionExit);
        }

        private void OnBoxCollisionEnter(Collider2D collider)
        {
            if (m_canShow)
            {
                //Check if it's player
                if ((m_playerLayerMask & (1 << collider.gameObject.layer)) != 0)
                {
                    m_canShow = false;
                }
            }
        }

        private void OnBoxCollisionExit(Collider2D collider)
        {
            if (!m_canShow)
            {
                //Check if it's player
                if ((m_playerLayerMask & (1 << collider.gameObject.layer)) != 0)
                {
                    m_canShow = true;
                }
            }
        }

        #endregion

        protected override void OnSpineEvent(TrackEntry entry, Spine.Event eventData)
        {
            base.OnSpineEvent(entry, eventData);

            // Ties the weapon's shot to the moment the animation emits its Fire event.
            if (eventData.String.Equals(k_fire))
            {
                m_handleWeapon.ShootStart();
            }
        }

        /// <summary>
        /// Transition table: Initialising goes to InitialDelay, InitialDelay or Hidden go to
        /// Visible on Appear, Visible goes to Shooting on Shoot, and Visible or Shooting go to
        /// Hidden on Hide. Actions from any other state are not listed.
        /// </summary>
        private sealed class ShootingEnemyControllerFSMDescriptor : FSMDescriptor
        {
            public ShootingEnemyControllerFSMDescriptor()
            {
                AddTransitionInfo(Action.InitialDelay, State.Initialising, State.InitialDelay);

                AddTransitionInfo(Action.Hide, State.Shooting, State.Hidden);
                AddTransitionInfo(Action.Hide, State.Visible, State.Hidden);
                AddTransitionInfo(Action.Appear, State.InitialDelay, State.Visible);
                AddTransitionInfo(Action.Appear, State.Hidden, State.Visible);

                AddTransitionInfo(Action.Shoot, State.Visible, State.Shooting);
            }

            public enum State
            {
                Initialising,
                InitialDelay,

                Hidden,
                Visible,

                Shooting,
            }

            public enum Action
            {
                InitialDelay,

                Hide,
                Appear,

                Shoot,
            }
        }
    }
}
