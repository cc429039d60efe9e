/*
 * Builds collectibles in a level from CollectibleData metadata. OnCompleteInitialisation fetches
 * the metadata loader, so it must have run before SpawnCollectible, which reads that loader on
 * every call. SetupCollectible reads a placed CollectibleImportData and does one of three things:
 * spawns the item at once, swaps the generic phlegm ball for a player-specific one, or hands the
 * placement to its CollectibleSpawner for a later reveal. SpawnCollectible stacks a container
 * prefab, the item prefab and optional sparkles, sets up any CollectibleView, then adds a pickable
 * class chosen from metadata. SpawnPhysicsCollectible reuses it and adds falling physics.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class CollectibleFactory : Factory
    {
        // Constants
        private const string k_prefabPathCollectible = "Prefabs/Collectibles/Collectible";
        private const string k_prefabPathSparkleFX = "Prefabs/Collectibles/SparkleFX";
        /// <summary>
        /// Container name format; with id "Shield" the container is named "Collectible_Shield".
        /// </summary>
        private const string k_collectibleName = "Collectible_{0}";

        /// <summary>
        /// Null until OnCompleteInitialisation runs, so a spawn before then throws at the GetItem
        /// call.
        /// </summary>
        private MetadataLoader<CollectibleData> m_metadataLoader;

        /// <summary>
        /// Constructor for CollectibleFactory, called from within the base class' init
        /// function.
        /// </summary>
        /// 
        public CollectibleFactory()
            : base()
        {
        }

        protected override void OnCompleteInitialisation()
        {
            base.OnCompleteInitialisation();

            // Load metadata
            m_metadataLoader = GlobalDirector.Service<MetadataService>().GetLoader<CollectibleData>();
        }

        /// <summary>
        /// Checks spawn time type on a collectible and spawns
        /// immediately if that is the spawn style.
        /// </summary>
        /// 
        /// <param name="levelController"> reference to the level controller </param>
        /// <param name="localDirector"> The reference to the localDirector that will own any spawned object. </param>
        /// <param name="playerType"> The current player type, used to pick player specific collectibles. </param>
        /// 
        public void SetupCollectible(LocalDirector localDirector, LevelController levelController, CollectibleImportData collectibleData, PlayerType playerType)
        {
            // Check spawn time type to see whether it should spawn now or
            // wait until triggered
            switch (collectibleData.m_spawnTime)
            {
                case SpawnTimeType.OnCreation:
                    // string.Equals here is an exact, case-sensitive match, so only "PhlegmBall"
                    // takes the per-player branch; any other id spawns as written under the
                    // placement's transform.
                    if (string.Equals(collectibleData.m_id, "PhlegmBall") == false)
                    {
                        SpawnCollectible(localDirector, levelController, collectibleData.transform, collectibleData.m_id);
                    }
                    else
                    {
                        // Stays null when no player-specific variant applies, and then nothing is
                        // spawned.
                        string playerCollectibleID = null;
                        switch (playerType)
                        {
                            case PlayerType.Hank:
                            case PlayerType.Pedro:
                                break;

                            case PlayerType.Mavis:
                                playerCollectibleID = "MavisPhlegmball";
                                break;

                            case PlayerType.Wendy:
                                playerCollectibleID = "WendyPhlegmBall";
                                break;

                            // Hank, Pedro and any unexpected player type get no phlegm ball; the
                            // unexpected case also logs an error.
                            default:
                                Debug.LogErrorFormat("Unexpected player type: {0}", playerType);
                                break;
                        }

                        if (playerCollectibleID != null)
                        {
                            SpawnCollectible(localDirector, levelController, collectibleData.transform, playerCollectibleID);
                        }
                    }
                    break;

                case SpawnTimeType.OnScreen:
                    // OnScreen is rejected for collectibles: an error is logged and no item is
                    // made.
                    Debug.LogErrorFormat("{0} is not a valid spawn time for collectibles", SpawnTimeType.OnScreen);
                    break;

                case SpawnTimeType.OnTrigger:
                    // Triggered placements need a CollectibleSpawner on the same object; it spawns
                    // the item inactive and only shows it once OnTriggered starts the reveal.
                    var collectibleSpawner = collectibleData.gameObject.GetComponentOrAssert<CollectibleSpawner>();
                    collectibleSpawner.Initialise(localDirector, levelController, collectibleData);
                    break;

                default:
                    Debug.LogErrorFormat("Unhandled spawn time: {0}", collectibleData.m_spawnTime);
                    break;
            }
        }

        /// <summary>
        /// Spawns a collectible of the relevant type
        /// </summary>
        /// 
        public GothPickable SpawnCollectible(LocalDirector localDirector, LevelController levelController, Transform parent, string collectibleID, bool enableSequences = true)
        {
            // The container is the item's root and is the object that receives the pickable
            // component; parent may be null, as the pooled path passes.
            var container = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathCollectible, parent);
            container.name = string.Format(k_collectibleName, collectibleID);

            // The metadata for the id supplies the prefab path, the sparkle flag and the type that
            // picks the pickable class below.
            var collectibleData = m_metadataLoader.GetItem(collectibleID);
            var colectibleGameObject = ResourceUtils.LoadAndInstantiateGameObject(collectibleData.m_prefabPath, container.transform);
            if (collectibleData.m_sparkles == true)
            {
                ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathSparkleFX, colectibleGameObject.transform);
            }

            // The view is given the whole container, so it gathers sequences and particles from
            // the item prefab too; enableSequences is false for physics spawns.
            CollectibleView collectibleView = container.FindComponent<CollectibleView>();
            if (collectibleView != null)
            {
                collectibleView.Initialise(container, enableSequences);
            }

            GothPickable collectible = null;
            // Types without a case fall back to plain GothPickable. Currency is split again by id:
            // type "Currency" with id "WolfPup" gets WolfPupPickable, and a currency with any
            // other id gets the plain class.
            switch (collectibleData.m_type)
            {
                case "ExtraLife":
                    collectible = container.AddComponent<GothPickableExtraLife>();
                    break;

                case "Shield":
                    collectible = container.AddComponent<GothPickableShield>();
                    break;

                case "CoinMultiplier":
                    collectible = container.AddComponent<GothPickableCoinMultiplier>();
                    break;

                case "Currency":
                    switch (collectibleData.m_id)
                    {
                        case "ShrunkenHead":
                            collectible = container.AddComponent<ShrunkenHeadPickable>();
                            break;
                        case "WolfPup":
                            collectible = container.AddComponent<WolfPupPickable>();
                            break;
                        default:
                            collectible = container.AddComponent<GothPickable>();
                            break;
                    }
                    break;

                default:
                    collectible = container.AddComponent<GothPickable>();
                    break;
            }

            // Every branch above assigns collectible, so Initialise always has a component to set
            // up with the same metadata.
            collectible.Initialise(localDirector, collectibleData, levelController);

            return collectible;
        }

        /// <summary>
        /// Spawns a physic collectible of the relevant type
        /// </summary>
        public GothPickable SpawnPhysicsCollectible(LocalDirector localDirector, LevelController levelController, Transform parent, string collectibleID)
        {
            // Spawned with sequences off, so none of them play while the item falls.
            GothPickable collectible = SpawnCollectible(localDirector, levelController, parent, collectibleID, false);

            var go = collectible.gameObject;
            // Relies on the item prefab holding a Rigidbody2D. Gravity scale 1 makes it fall, and
            // frozen rotation keeps it upright; CollectiblePooledItem.OnReset restores the same
            // gravity on reuse.
            var rb = go.GetComponentInChildren<Rigidbody2D>();
            rb.gravityScale = 1;
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;

            go.AddComponent<BoxCollider2D>();

            return collectible;
        }
    }
}
