using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Goth;
using Goth.Serialisables;
using Goth.Streaming;
using MoreMountains.CorgiEngine;
using UnityEngine;
using CoreFramework;
using UnityEngine.Assertions;


namespace MoreMountains.CorgiEngine

{
    /// <summary>
    /// A checkpoint / respawn point class.
    /// The player respawns at this object's position after reaching it.
    /// </summary>
    [RequireComponent(typeof(BoxCollider2D))]
    [AddComponentMenu("Corgi Engine/Spawn/Checkpoint")]
    public class CheckPoint : MonoBehaviour
    {
        /// <summary>
        /// Copied from the import data in Initialise; zero until then.
        /// </summary>
        public int Index { get; private set; }

        /// the direction in which player will be facing after spawning
        [Header("Spawn")]
        public Character.FacingDirections FacingDirection = Character.FacingDirections.Right;

        public Goth.SpawnImportData m_importData;

        protected bool _reached;
        protected bool m_initialised = false;
        protected NotificationService m_notificationService;

        [SerializeField]
        private TextMesh m_textMesh;
        
        [SerializeField]
        private Goth.CheckPointView m_view;

        protected List<Respawnable> _listeners = new List<Respawnable>();

        // Spawn position of this checkpoint
        protected Vector3 m_spawnPosition = Vector3.zero;

        private void Start()
        {
            if (m_textMesh != null)
            {
                // Get collider bounds
                Collider2D coll = GetComponent<Collider2D>();
                Bounds bounds = coll.bounds;

                // Move textmesh
                Vector3 pos = m_textMesh.transform.localPosition;
                // Moves the label down by half the collider height. A collider 4 units tall moves
                // it 2 units lower.
                pos.y -= bounds.size.y * 0.5f;
                m_textMesh.transform.localPosition = pos;

                // Show offset plus ignore z (+ -> right)
                m_textMesh.text = transform.position.x.ToString();
            }
        }

        private void OnDestroy()
        {
            if (m_notificationService != null)
            {
                // Unsubscribing keeps the service from calling back into a destroyed checkpoint.
                m_notificationService.RemoveObserver(OnCheckPointReached);
                m_notificationService = null;
            }
        }

        public virtual void Initialise(SpawnImportData importData)
        {
            // Repeated calls neither register a second observer nor replace the data; the first
            // import data is kept.
            if (!m_initialised)
            {
                // Get data
                m_importData = importData;

                // Cache notification service
                m_notificationService = GlobalDirector.Service<NotificationService>();
                m_notificationService.AddObserver(GothNotifications.k_checkpointReached, OnCheckPointReached);

                // Cache spawn position offset
                m_spawnPosition = transform.position;
                
                // Set player facing dir
                FacingDirection = m_importData.m_respawnDirection;

                // Set checkpoint index
                Index = importData.m_index;

                m_initialised = true;
            }
        }

        public virtual void SpawnPlayer(Character player)
        {
            // Only update the level manager if we aren't respawning, else the progress is in-correct
            bool updateManager = player.ConditionState.CurrentState != CharacterStates.CharacterConditions.Respawn;

            // Reposition player
            player.RespawnAt(m_spawnPosition, FacingDirection);

            if (updateManager)
            {
                // If we did this because of a respawn we don't need to update the level manager
                m_notificationService.PostNotification(GothNotifications.k_checkpointUpdate);
            }
            
            // Visuals   
            m_view.TriggerActive();
        }

        public void RespawnObjects()
        {
            // Objects respawn in assignment order, once for each time they were registered.
            foreach (Respawnable listener in _listeners)
            {
                listener.TriggerRespawn();
            }
        }

        public virtual void AssignObjectToCheckPoint(Respawnable listener)
        {
            // There is no duplicate check; an object assigned twice is respawned twice per
            // RespawnObjects call.
            _listeners.Add(listener);
        }

        /// <summary>
        /// When the player enters the checkpoint, it becomes the new respawn point for the player.
        /// </summary>
        /// <param name="collider">Collider.</param>
        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            // Get character
            Character character = collider.GetComponent<Character>();
            // Only a Character on the entering collider itself counts; unlike SurfaceModifier,
            // parents are not searched.
            if (character == null)
            {
                return;
            }
            
            // Only player characters can pass checkpoints
            if (character.CharacterType != Character.CharacterTypes.Player)
            {
                return;
            }
            
            // Verify we haven't already reached this checkpoint
            if (_reached)
            {
                return;
            }  
            
            // If we don't have a level manager, there's no point. This should never happen!
            if (LevelManager.Instance == null)
            {
                return;
            }

            // Ignore if this is the current checkpoint
            var currentCheckpoint = LevelManager.Instance.GetCurrentCheckpoint();
            // Re-entering the current checkpoint logs nothing and posts no notification or sound.
            if (currentCheckpoint == this)
            {
                return;
            }

            // Set level manager target check point
            LevelManager.Instance.SetCurrentCheckpoint(this);

            // Send notification
            m_notificationService.PostNotification(GothNotifications.k_checkpointReached, this);
            GlobalDirector.Service<AudioService>().Play2DSound("CheckpointReached");
        }       

        protected virtual void OnDrawGizmos()
        {

        }

        void OnCheckPointReached(Notification notification)
        {
            // We need to check if any other checkpoint was reached, as in this case, we'll need to disable ours
            if (this == (CheckPoint) notification.m_sender)
            {
                m_view.TriggerActive();
                return;
            }

            m_view.TriggerNotActive();
        }
    }
}
