/*
 * Base behaviour for collectible pickups in a level. Initialise must run first: it caches
 * services, builds a position-based unique id, fades unique items already encountered, and gets
 * the player now or once the level controller reports it is initialised. Pick then raises
 * OnCollected, records unique items, routes currency either to the player's grind total or to the
 * bank, adds score, spawns a throttled particle and plays a sound chosen by currency id. A touch
 * from a death volume asks listeners to destroy the item instead of picking it.
 */
using System;
using MoreMountains.CorgiEngine;
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public class GothPickable : MoreMountains.CorgiEngine.PickableItem
    {
        public event System.Action<Collider2D> OnRequestDestroy;

        /// <summary>
        /// Level name, collectible id, and then the integer x and y joined with no separator
        /// between them.
        /// </summary>
        protected const string k_uniqueIDFormat = "{0}_{1}_{2}{3}";

        protected CollectibleData m_data;

        protected CollectibleService            m_collectibleService;
        protected ScoreService                  m_scoreService;
        protected CoreFramework.BankService          m_bankService;
        protected CoreFramework.PooledObjectsService m_pooledObjectsService;
        protected CoreFramework.FirstEncounterService  m_firstEncounterService;

        protected PlayerController              m_player;

        protected LevelController               m_levelController;

        protected string                        m_uniqueID = string.Empty;

        protected GothAudioService              m_audioService;

        protected AnalyticsService m_analyticsService;

        private const float k_minTimeSpawnParticle = 0.1f;
        /// <summary>
        /// Static, so the particle throttle is shared by all pickups rather than kept per item.
        /// </summary>
        private static float s_timeLastSpawnedParticle = 0;

        /// <summary>
        /// Half-transparent white, applied to unique items the player has already encountered.
        /// </summary>
        protected readonly Color k_alreadyPickedColour = new Color(1f, 1f, 1f, 0.5f);

        /// <summary>
        /// Bank account for non-grind currency; subclasses may replace it.
        /// </summary>
        protected string m_accountID = "LevelAccount";

        public event System.Action OnCollected;

        public virtual void Initialise(LocalDirector localDirector, CollectibleData data, 
            LevelController levelController)
        {
            m_collectibleService = localDirector.GetService<CollectibleService>();
            m_scoreService = localDirector.GetService<ScoreService>();
            m_firstEncounterService = GlobalDirector.Service<FirstEncounterService>();
            m_bankService = GlobalDirector.Service<BankService>();
            m_pooledObjectsService = GlobalDirector.Service<PooledObjectsService>();

            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();

            m_levelController = levelController;
            m_data = data;

            // The id depends on transform position, so it has to be built after the object is
            // placed.
            m_uniqueID = GetUniqueID(levelController.GetLevelName());

            if (m_data.m_unique && m_firstEncounterService.IsEncountered(m_uniqueID))
            {
                SpriteRenderer spriteRenderer = GameObjectExtension.FindComponent<SpriteRenderer>(gameObject);

                if (spriteRenderer != null)
                {
                    spriteRenderer.color = k_alreadyPickedColour;
                }
            }

            if (levelController.m_initialised)
            {
                RetrievePlayer(levelController);
            }
            else
            {
                // Until the level is initialised there is no player; m_player stays null and grind
                // pickups cannot be credited before this handler runs.
                levelController.OnLevelInitialised += () =>
                {
                    RetrievePlayer(levelController);
                };
            }
        }

        /// <summary>
        /// Only a "Currency" item with id "CoinL" counts as grind; this decides in Pick whether the
        /// value goes to the player or the bank.
        /// </summary>
        public bool IsGrindPickup()
        {
            bool retVal = false;

            if (string.Equals(m_data.m_type, "Currency") &&
                string.Equals(m_data.m_id, "CoinL"))
            {
                retVal = true;
            }

            return retVal;
        }

        protected override void Pick()
        {
            ActionExtension.SafeInvoke(OnCollected);

            if(m_data.m_unique)
            {
                m_collectibleService.SetUniqueCollected(m_data, m_uniqueID);
            }

            // Grind goes to the player object instead of the bank, so it needs RetrievePlayer to
            // have run.
            if (IsGrindPickup())
            {
                m_player.AddGrindCurrency(m_data.m_currencyItem.m_value);
            }
            else if (m_data.m_currencyItem.m_value > 0)
            {
                m_bankService.Deposit(m_data.m_currencyItem, m_accountID);
            }

            if(m_data.m_score > 0)
            {
                m_scoreService.AddScore(m_data.m_score);
            }

            // Spawns at most one collection particle per 0.1 seconds across all pickups: pickups
            // at times 1.00 and 1.05 give one particle, and a third at 1.20 gives another.
            if (Time.time - s_timeLastSpawnedParticle > k_minTimeSpawnParticle)
            {
                s_timeLastSpawnedParticle = Time.time;
                m_pooledObjectsService.SpawnObject("LevelParticles", "ItemCollection", transform.position, new Quaternion());
            }

            // Unknown currency ids only log a warning; the rest of the pickup has already
            // happened.
            switch (m_data.m_currencyItem.m_currencyID)
            {
                case "LootBoxKey":
                    m_audioService.Play2DSound("SpecialCollect");
                    // Analytics
                    m_analyticsService.LogParameter("keyAvailable", 1);
                    break;

                case "ShrunkenHead":
                    m_audioService.Play2DSound("SpecialCollect");
                    break;

                case "PhlegmBall":
                    m_audioService.Play2DSound("PhlegmCollect");
                    // Analytics
                    m_analyticsService.IncreaseParamCount("projectilesCollected", m_data.m_currencyItem.m_value);
                    break;

                case "Grind":
                    m_audioService.Play2DSound("CoinCollect");
                    break;

                case "WolfPup":
                    m_audioService.Play2DSound("WolfPupHowl");
                    break;

                default:
                    Debug.LogWarning("No audio trigger for pickable: " + m_data.m_currencyItem.m_currencyID);
                    break;
            }
        }

        protected virtual void RetrievePlayer(LevelController levelController)
        {
            m_player = levelController.GetPlayer();
        }

        private string GetUniqueID(string levelName)
        {
            // Casting truncates toward zero: level "L1", id "Coin" at (12.7, -3.2) gives
            // "L1_Coin_12-3".
            return string.Format(k_uniqueIDFormat, levelName, m_data.m_id, (int)transform.position.x, (int)transform.position.y);
        }

        public override void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider.CompareTag("DeathVolume"))
            {
                // The delegate goes into a local first so that a listener unsubscribing between
                // the check and the call cannot cause a null call.
                System.Action<Collider2D> onRequestDelete = OnRequestDestroy;

                if (onRequestDelete != null)
                {
                    onRequestDelete(collider);
                }
            }
            else
            {
                base.OnTriggerEnter2D(collider);
            }
        }
    }
}
