using CoreFramework;
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Reveals a hidden collectible in smoke when triggered, then hides it again after a delay.
    /// </summary>
    public sealed class CollectibleSpawner : MonoBehaviour, ITriggerable
    {
        private GothPickable m_collectible = null;

        private const float k_spriteToggleDelay = 0.15f;

        /// <summary>
        /// State order: Revealing → Revealed → Hiding → Hid → None. Each step waits on its own
        /// timer.
        /// </summary>
        private enum CollectibleState
        {
            None,
            Revealing,
            Revealed,
            Hiding,
            Hid,
        }

        /// <summary>
        /// Spawns the collectible once per level.
        /// </summary>
        /// 
        /// <param name="localDirector"> The reference to the localDirector that will own any spawned object. </param>
        /// <param name="levelController"> Reference to the level controller. </param>
        /// <param name="importData"> The collectible import data for the collectible </param>
        /// 
        public void Initialise(LocalDirector localDirector, LevelController levelController, CollectibleImportData importData)
        {
            m_importData = importData;

            var collectibleFactory = localDirector.GetFactory<CollectibleFactory>();
            // The collectible is spawned at initialisation but kept inactive until the reveal.
            m_collectible = collectibleFactory.SpawnCollectible(localDirector, levelController, transform, importData.m_id);

            // Listen out for when the collectible has been collected
            m_collectible.OnCollected += OnPickableCollected;
            m_collectible.gameObject.SetActive(false);

            m_pooledObjectsService = GlobalDirector.Service<PooledObjectsService>();
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
        }

        public void OnTriggered()
        {
            // A spawner only fires once; later triggers log an error and are ignored.
            if(m_triggered == true)
            {
                Debug.LogError("Triggering an already triggered CollectibleSpawner");
                return;
            }

            m_triggered = true;

            m_state = CollectibleState.Revealing;
            m_timeRevealingStarted = Time.time;
        }

        private void Update()
        {
            switch (m_state)
            {
                case CollectibleState.Revealing:
                    // Timers compare against Time.time, so pausing with timeScale also pauses the
                    // reveal.
                    if (Time.time - m_timeRevealingStarted > m_importData.m_delay)
                    {
                        m_state = CollectibleState.Revealed;
                        m_timeRevealedStarted = Time.time;

                        // Spawn the poof - trap secret islands has collectible spawners so can't do this
                        // in an OnCreation way.
                        m_pooledObjectsService.SpawnObject("LevelParticles", "CollectibleReveal", transform.position, default(Quaternion));

                        Vector3 position = transform.position;
                        // The sound is played with z flattened to 0.
                        position.z = 0;
                        m_audioService.Play3DSound("SmokePuffSfx", position);
                    }
                    break;

                case CollectibleState.Revealed:
                    // Show and hide the sprites after a short delay so you don't see it until
                    // the smoke has covered it
                    if (Time.time - m_timeRevealedStarted > k_spriteToggleDelay)
                    {
                        m_state = CollectibleState.Hiding;
                        m_timeHidingStarted = Time.time;

                        m_collectible.gameObject.SetActive(true);
                    }
                    break;

                case CollectibleState.Hiding:
                    // If m_hideDelay is 0, the hide poof spawns on the next frame after the pickup
                    // appears.
                    if (Time.time - m_timeHidingStarted > m_importData.m_hideDelay)
                    {
                        m_state = CollectibleState.Hid;
                        m_timeHidStarted = Time.time;

                        // Spawn the poof - trap secret islands has collectible spawners so can't do this
                        // in an OnCreation way.
                        m_pooledObjectsService.SpawnObject("LevelParticles", "CollectibleReveal", transform.position, default(Quaternion));
                    }

                    break;

                case CollectibleState.Hid:
                    // Show and hide the sprites after a short delay so you don't see it until
                    // the smoke has covered it
                    if (Time.time - m_timeHidStarted > k_spriteToggleDelay)
                    {
                        m_state = CollectibleState.None;

                        // Ending in None leaves the collectible inactive; the spawner cannot fire
                        // again because m_triggered stays set.
                        m_collectible.gameObject.SetActive(false);
                    }
                    break;


            }
        }

        private void OnPickableCollected()
        {
            // We should probably despawn ourselves here but who knows what game systems might be listening out
            // for the object so calling destroy on the object might cause bugs, instead we'll toggle on and off
            // the sprites again.
            m_collectible.OnCollected -= OnPickableCollected;

            // Collection stops the state machine, so later reveal or hide steps do not reactivate
            // a pickable that was collected.
            m_state = CollectibleState.None;
        }

        private PooledObjectsService m_pooledObjectsService;
        private CollectibleImportData m_importData;
        private GothAudioService m_audioService;

        private CollectibleState m_state = CollectibleState.None;
        private bool m_triggered = false;
        private float m_timeRevealingStarted = 0;
        private float m_timeRevealedStarted = 0;
        private float m_timeHidingStarted = 0;
        private float m_timeHidStarted = 0;
        
    }
}
