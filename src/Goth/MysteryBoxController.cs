/*
 * Runs a box that releases collectibles when hit. The constructor copies the spawn weights from
 * metadata, sets the hit count and creates a pool whose item builder spawns a weighted-random
 * collectible that starts hidden. Each hit from the view lowers the count. On a spawning hit, a
 * pooled item is shown above the box, launched with a random impulse, and sounds play, then the
 * view animates the remaining hits. The static discovered state becomes HIDDEN when a box is built
 * and FOUND when one spawns.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class MysteryBoxController : Entity
    {
        public enum DiscoveredState
        {
            NA,
            HIDDEN,
            FOUND
        }

        private const string k_poolName = "MysteryBoxPool";

        /// <summary>
        /// Spawned items appear one unit above the box.
        /// </summary>
        private readonly Vector3 k_spawnOffset = Vector3.up;
        /// <summary>
        /// The impulse x is drawn from 2 to 4 and the y from 4 to 5.5, each axis separately.
        /// </summary>
        private readonly Vector2 k_impulseMin = new Vector2(2f, 4f);
        private readonly Vector2 k_impulseMax = new Vector2(4f, 5.5f);

        private LevelController m_levelController;
        private CollectibleFactory m_collectibleFactory;
        private MysteryBoxData m_mysteryBoxData;
        private MysteryBoxView m_view;
        private GothAudioService m_audioService;
        private Pool<PooledItem> m_pool;
        private Dictionary<string, float> m_contentWeights;

        private int m_numberOfHitsLeft = 1;

        public static DiscoveredState m_discoveredState = DiscoveredState.NA;

        public MysteryBoxController(LocalDirector localDirector, LevelController levelController, MysteryBoxView view, MysteryBoxData mysteryBoxData) : base(localDirector)
        {
            m_levelController = levelController;
            m_collectibleFactory = localDirector.GetFactory<CollectibleFactory>();

            m_view = view;
            m_view.OnPlayerHit += OnPlayerHit;

            m_mysteryBoxData = mysteryBoxData;
            // The weights are copied so that zeroing one in BuildPooledItem changes only this box,
            // not the metadata dictionary.
            m_contentWeights = new Dictionary<string, float>(m_mysteryBoxData.m_spawnables);

            m_numberOfHitsLeft = m_mysteryBoxData.m_hitRequired;

            m_pool = new Pool<PooledItem>(k_poolName, m_mysteryBoxData.m_hitRequired + 1, false, BuildPooledItem(localDirector, m_mysteryBoxData), m_view.m_transform);

            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;

            m_discoveredState = DiscoveredState.HIDDEN;
        }

        /// <summary>
        /// Supplies the weight for the weighted pick from the live per-box copy, so any weight
        /// zeroed earlier applies to later picks.
        /// </summary>
        private float GetWeight(string item, int index)
        {
            return m_contentWeights[item];
        }

        private void OnPlayerHit()
        {
            // Hits after the box is emptied do nothing, not even the view animation.
            if (m_numberOfHitsLeft <= 0)
            {
                return;
            }

            m_numberOfHitsLeft--;
            // A box that does not spawn on every hit spawns once, on the hit that empties it.
            if (m_mysteryBoxData.m_spawnOnHit || m_numberOfHitsLeft == 0)
            {
                var item = m_pool.GetItem();
                item.m_gameObject.SetActive(true);
                item.m_gameObject.transform.position = m_view.m_transform.position + k_spawnOffset;
                item.m_gameObject.transform.rotation = Quaternion.identity;

                CollectibleView collectibleView = item.m_gameObject.GetComponentInChildren<CollectibleView>();
                collectibleView.ForceDisableMoveSequences();
                collectibleView.SetSequencesActive(true);

                Vector2 impulseVelocity = new Vector2(UnityEngine.Random.Range(k_impulseMin.x, k_impulseMax.x), UnityEngine.Random.Range(k_impulseMin.y, k_impulseMax.y));
                // The launch side alternates with the remaining hits. With 3 hits required and
                // spawning on every hit, remaining 2 launches left, 1 launches right and 0
                // launches left.
                if (m_numberOfHitsLeft % 2 == 0)
                {
                    impulseVelocity.x = -impulseVelocity.x;
                }

                Rigidbody2D rb2d = item.m_gameObject.GetComponentOrAssert<Rigidbody2D>();
                // Gravity and frozen rotation make the item arc out of the box without spinning.
                rb2d.gravityScale = 1f;
                rb2d.constraints = RigidbodyConstraints2D.FreezeRotation;
                rb2d.AddForce(impulseVelocity, ForceMode2D.Impulse);

                Vector3 position = m_view.transform.position;
                position.z = 0f;

                m_audioService.Play3DSound("SmokePuffSfx", position);
                m_audioService.Play3DSound("MysteryBoxHit", position);

                m_discoveredState = DiscoveredState.FOUND;
            }

            // This runs on every counted hit, whether or not it spawned anything, so the view can
            // show the remaining count.
            m_view.TriggerHit(m_numberOfHitsLeft);
        }

        /// <summary>
        /// Returns the pool's build callback. Each call picks one spawnable by weight, and for
        /// Shield or CoinMultiplier it zeroes that weight for later picks. It then spawns the item
        /// under the box, adds a 2D box collider and leaves the item inactive until a hit shows it.
        /// </summary>
        private Action<PooledItem, Dictionary<string, object>> BuildPooledItem(LocalDirector localDirector, MysteryBoxData mysteryBoxData)
        {
            return (pooledItem, data) =>
            {
                List<string> spawnables = new List<string>(mysteryBoxData.m_spawnables.Keys);
                string spawnable = spawnables.GetWeightedRandomItemsFromList(1, GetWeight).GetFirst();
                if (string.Equals(spawnable, "Shield") || string.Equals(spawnable, "CoinMultiplier"))
                {
                    m_contentWeights[spawnable] = 0f;
                }

                GothPickable collectible = m_collectibleFactory.SpawnCollectible(localDirector, m_levelController, m_view.m_transform, spawnable, false);
                collectible.gameObject.AddComponent<BoxCollider2D>();
                collectible.gameObject.SetActive(false);
                pooledItem.Initialise(collectible.gameObject, m_view.transform);
            };
        }
    }
}
