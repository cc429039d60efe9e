/*
 * Links an enemy's Corgi Engine character to its EnemyView and to the loot it drops.
 * Movement-state and damage events for this enemy pick the view's run, idle and hurt animations.
 * Death or a stomp turns off its touch damage, and revive turns it back on. When the death fade
 * completes, the view is hidden and the configured collectibles are spawned from the pool with
 * impulses that fan them out. Spawned items are kept in a list so a player-killed notification can
 * return them to the pool.
 */
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;
using DG.Tweening;
using CoreFramework;
using MoreMountains.Tools;

namespace Goth
{
    public class EnemyController : CharacterController, MMEventListener<MMStateChangeEvent<MoreMountains.CorgiEngine.CharacterStates.MovementStates>>, MMEventListener<MMDamageTakenEvent>, MMEventListener<MMStompEvent>
    {
        /// <summary>
        /// The horizontal spread of dropped collectibles spans this total width centred on zero, so
        /// x runs from -2.5 to 2.5.
        /// </summary>
        private const float k_maxHorizontalImpulse = 5;
        /// <summary>
        /// Every collectible gets at least this upward impulse; the arc for three or more adds
        /// k_verticalImpulseDelta per step towards the middle.
        /// </summary>
        private const float k_minVerticalImpulse = 9;
        private const float k_verticalImpulseDelta = 0.2f;
        private const float k_gravityScale = 1;

        public EnemyView m_view { get; private set; }
        public EnemyModel m_model { get; private set; }

        private int m_collectibleCount;
        private string m_collectibleId = string.Empty;
        /// <summary>
        /// Items spawned on this enemy's deaths, returned to the pool when the player is killed.
        /// </summary>
        private List<PooledItem> m_collectibleItems = new List<PooledItem>();

        private readonly Vector3 k_coinSpawnOffset = Vector3.up;

        private DamageOnTouch m_damageOnTouch;
        private Stompable m_stompable;

        // Constructor
        public EnemyController(LocalDirector localDirector, LevelController levelController, EnemyView view, EnemyModel model, Character character, EnemyData data, EnemySpawnImportData importData) : base(localDirector, view, character, data)
        {
            m_view = view;
            m_model = model;
            // Both the default and the current movement speed take the enemy data's speed.
            CharacterHorizontalMovement movement = m_character.GetComponent<CharacterHorizontalMovement>();
            if (movement != null)
            {
                movement.DefaultMovementSpeed = data.m_speed;
                movement.MovementSpeed = data.m_speed;
            }

            m_collectibleCount = data.m_collectibleCount;
            m_collectibleId = data.m_collectibleId;
        }

        public override void Initialise()
        {
            base.Initialise();
            // We need to get the damage on touch.
            m_damageOnTouch = GetDamageOnTouchRef();
            // Looked up once here; a missing component leaves the field null, which OnDeath and
            // OnRevive both check.
            m_stompable = m_character.gameObject.FindComponent<Stompable>();
        }
        protected override void OnDeath(MoreMountains.CorgiEngine.Health.CauseOfDeath causeOfDeath) 
        {
            base.OnDeath(causeOfDeath);

            // deactivate the damage on touch.
            if (m_damageOnTouch != null)
            {
                m_damageOnTouch.enabled = false;
                m_damageOnTouch.OnStartTouch -= OnStartTouch;
            }
            if (m_stompable != null)
            {
                m_stompable.enabled = false;
            }
        }

        // Listen to events.
        public void OnMMEvent(MoreMountains.Tools.MMStateChangeEvent<MoreMountains.CorgiEngine.CharacterStates.MovementStates> characterEvent)
        {
            // Only events for this enemy's own view count, and none once it is dead, so a late
            // state change cannot replace the death animation with idle or run.
            if (characterEvent.Target == m_view.gameObject && m_character.ConditionState.CurrentState != MoreMountains.CorgiEngine.CharacterStates.CharacterConditions.Dead)
            {
                switch (characterEvent.NewState)
                {
                    case MoreMountains.CorgiEngine.CharacterStates.MovementStates.Idle:
                        m_view.TriggerIdle();
                        break;

                    case MoreMountains.CorgiEngine.CharacterStates.MovementStates.Walking:
                    case MoreMountains.CorgiEngine.CharacterStates.MovementStates.Running:
                        m_view.TriggerRun();
                        break;
                }
            }
        }
        public void OnMMEvent(MMDamageTakenEvent damageEvent)
        {
            if (damageEvent.AffectedCharacter == m_character)
            {
                // Lethal hits leave CurrentHealth at 0 and skip the hurt animation, leaving that
                // case to OnDeath.
                if (damageEvent.DamageCaused > 0 && damageEvent.CurrentHealth > 0)
                {
                    m_view.TriggerHurt();
                }
            }
        }
        public virtual void OnMMEvent(MMStompEvent stompEvent)
        {
            if (stompEvent.AffectedCharacter == m_character)
            {
                // A stomped enemy stops dealing touch damage, while its Stompable stays enabled
                // here, unlike in OnDeath.
                if (m_damageOnTouch != null)
                {
                    m_damageOnTouch.enabled = false;
                    m_damageOnTouch.OnStartTouch -= OnStartTouch;
                }
            }
        }
        protected override void StartEventListening()
        {
            base.StartEventListening();
            this.MMEventStartListening<MMStateChangeEvent<MoreMountains.CorgiEngine.CharacterStates.MovementStates>>();
            this.MMEventStartListening<MMDamageTakenEvent>();
            this.MMEventStartListening<MMStompEvent>();
            // Added without a null check, so this relies on m_notificationService already being
            // set when listening starts.
            m_notificationService.AddObserver(GothNotifications.k_playerKilled, OnPlayerKilled);
        }
        protected override void StopEventListening()
        {
            base.StopEventListening();
            this.MMEventStopListening<MMStateChangeEvent<MoreMountains.CorgiEngine.CharacterStates.MovementStates>>();
            this.MMEventStopListening<MMDamageTakenEvent>();
            this.MMEventStopListening<MMStompEvent>();
            if (m_notificationService != null)
            {
                m_notificationService.RemoveObserver(GothNotifications.k_playerKilled, OnPlayerKilled);
            }
        }
        protected override void OnDeathFadeComplete()
        {
            m_view.gameObject.SetActive(false);
            // Collectibles drop only when the data gives an id; the view's position is still read
            // after it is deactivated.
            if (!string.IsNullOrEmpty(m_collectibleId))
            {
                SpawnCollectibles();
            }
        }

        protected override void OnRevive()
        {
            base.OnRevive();
            if (m_damageOnTouch != null)
            {
                m_damageOnTouch.enabled = true;
                // Re-subscribes the handler removed on death or stomp. The OnDeath path also
                // checks m_damageOnTouch first, so that component may be absent.
                m_damageOnTouch.OnStartTouch += OnStartTouch;
            }
            if (m_stompable != null)
            {
                m_stompable.enabled = true;
            }
        }

        protected virtual DamageOnTouch GetDamageOnTouchRef()
        {
            DamageOnTouch damageOnTouch = m_character.gameObject.GetComponent<DamageOnTouch>();
            if (damageOnTouch == null)
            {
                damageOnTouch = m_character.gameObject.GetComponentInChildren<DamageOnTouch>();
            }
            return damageOnTouch;
        }


        /// <summary>
        /// One collectible goes straight up with impulse (0, 9). Two keep y at 9 and take x at
        /// thirds of the width: gradient 5 / 3 ≈ 1.67 from -2.5 gives -0.83 and 0.83. Three or more
        /// spread x evenly across -2.5 to 2.5 and rise 0.2 per step to the middle: for three,
        /// gradient 2.5 gives x -2.5, 0, 2.5 and y 9, 9.2, 9.
        /// </summary>
        private void SpawnCollectibles()
        {
            if (m_collectibleCount == 1)
            {
                Vector3 impulse = new Vector3(0, k_minVerticalImpulse, 0);
                PooledItem item = SpawnCollectible(m_collectibleId, m_view.transform.position, impulse);
                m_collectibleItems.Add(item);
            }

            // Two collectibles get eh same y position but vary by x.
            else if (m_collectibleCount == 2)
            {
                float gradient = k_maxHorizontalImpulse / (m_collectibleCount + 1);
                float minBound = -k_maxHorizontalImpulse * 0.5f;
                float xPos = minBound + gradient;
                float yPos = k_minVerticalImpulse;
                Vector3 impulse = new Vector3(xPos, yPos, 0);
                PooledItem item = SpawnCollectible(m_collectibleId, m_view.transform.position, impulse);
                m_collectibleItems.Add(item);

                xPos += gradient;
                impulse = new Vector3(xPos, yPos, 0);
                item = SpawnCollectible(m_collectibleId, m_view.transform.position, impulse);
                m_collectibleItems.Add(item);
            }
            else
            {
                float gradient = k_maxHorizontalImpulse / (m_collectibleCount - 1);
                float minBound = -k_maxHorizontalImpulse * 0.5f;
                float xPos = 0;
                float yPos = 0;
                Vector3 impulse = Vector3.zero;
                int yIdx = 0;

                // This is to link with x idx above, when we reach half point, we start decreasing yIdx.
                int midPoint = Mathf.FloorToInt(m_collectibleCount * 0.5f);

                for (int i = 0; i < m_collectibleCount; ++i)
                {
                    xPos = minBound + (i * gradient);
                    yPos = k_minVerticalImpulse + (yIdx * k_verticalImpulseDelta);
                    impulse = new Vector3(xPos, yPos, 0);
                    PooledItem item = SpawnCollectible(m_collectibleId, m_view.transform.position, impulse);
                    m_collectibleItems.Add(item);
                    if (i >= midPoint)
                    {
                        yIdx--;
                    }
                    else
                    {
                        yIdx++;
                    }
                }
            }
        }
        private PooledItem SpawnCollectible(string collectibleID, Vector3 pos, Vector3 impulse)
        {
            // Spawns one unit above the given position, taken from the pool under
            // "LevelCollectibles", then pushes its child Rigidbody2D with a single impulse.
            Vector3 spawnPos = pos + k_coinSpawnOffset;
            PooledObjectsService pooledObjectsService = GlobalDirector.Service<PooledObjectsService>();
            PooledItem item = pooledObjectsService.SpawnObject("LevelCollectibles", collectibleID, spawnPos, default(Quaternion));
            Rigidbody2D rigidbody2D = item.m_gameObject.GetComponentInChildren<Rigidbody2D>();
            rigidbody2D.AddForce(impulse, ForceMode2D.Impulse);
            return item;
        }
        /// <summary>
        /// Runs when the DamageOnTouch raises OnStartTouch, logging the model's death type to
        /// analytics.
        /// </summary>
        private void OnStartTouch()
        {
            // We can use this to check player deathType and report how he die.
            m_analyticsService.LogParameter("deathType", m_model.m_deathType);
        }
        private void OnPlayerKilled(Notification notification)
        {
            ResetSpawnedCollectibles();
        }
        /// <summary>
        /// Returns every item spawned on earlier deaths to the pool and empties the list, so
        /// collectibles dropped before the player died leave the level.
        /// </summary>
        private void ResetSpawnedCollectibles()
        {
            foreach (var item in m_collectibleItems)
            {
                item.ReturnToPool();
            }
            m_collectibleItems.Clear();
        }
    }
}
