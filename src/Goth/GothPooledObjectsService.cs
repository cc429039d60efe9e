/*
 * Extends the pooled-objects service with a coroutine that loads each LevelParticles prefab in
 * turn before a level. It also has a method that builds the LevelParticles pool and appends the
 * collectible pools listed in k_collectiblePools. CreateCustomPools expects PreloadData to have
 * finished; otherwise it logs an error but still creates the pools.
 */
using System.Collections;
using System.Collections.Generic;
using CoreFramework;
using UnityEngine;

namespace Goth
{
	public sealed class GothPooledObjectsService : PooledObjectsService
	{
		public bool PreLoadingData { get { return m_preloadingData; } }
		public bool PreLoadedData { get { return m_preloadedData; } }

		/// <summary>
		/// Maps a collectible key to the item count appended to the LevelCollectibles pool; CoinL
		/// gets 20 instances.
		/// </summary>
		private readonly Dictionary<string, int> k_collectiblePools = new Dictionary<string, int>()
		{
			{ GothIdentifiers.k_collectibleCoinL, 20 },
		};

		private bool m_preloadingData;
		private bool m_preloadedData;

		public void CreateCustomPools(LocalDirector localDirector, LevelController levelController)
		{
			if (!this.m_preloadedData)
			{
				Debug.LogError("PooledObjectsService has not preloaded data");
			}

			this.CreatePagePool<ParticlePooledItem>("LevelParticles");

			foreach (var collectiblePoolData in k_collectiblePools)
			{
				this.AppendPagePool<CollectiblePooledItem>(
					"LevelCollectibles",
					collectiblePoolData.Key,
					collectiblePoolData.Value,
					CollectiblePooledItem.GetPoolCreationDelegate(localDirector, levelController, collectiblePoolData.Key)
				);
			}
		}


		public IEnumerator PreloadData()
		{
			m_preloadingData = true;
			
			var pageDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<ObjectPoolPageData>() as ObjectPoolPageDataLoader;

			ResourceRequest resourceRequest = null;

			foreach (var objectData in pageDataLoader.GetItem("LevelParticles").m_objectData)
			{
				resourceRequest = Resources.LoadAsync(objectData.Value.m_prefabPath);
				// Each async load is awaited before the next one starts, so the loads run one at a
				// time.
				yield return new WaitUntil(() => resourceRequest.isDone);
			}

			m_preloadingData = false;
			m_preloadedData = true;
		}
	}
}
