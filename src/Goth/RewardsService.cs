using CoreFramework;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
	/// <summary>
	/// Service to handle spawning of reward items from gacha
	/// </summary>
	public sealed class RewardsService : Service
	{
		private const string k_prefabPathRewardsCanvas = "Prefabs/UI/Rewards/RewardsCanvas";

		public RewardsService()
		{
			this.k_burstDirectionRange = new RangeFloat(-1.0f, 1.0f);
			this.k_burstRadiusRange = new RangeFloat(75.0f, 150.0f);

			this.k_poolPaths = new Dictionary<string, string>()
			{
				{"Grind", "Prefabs/UI/Rewards/Grind"},
				{"Premium", "Prefabs/UI/Rewards/Premium"},
				{"Energy", "Prefabs/UI/Rewards/Energy"},
			};
			this.k_poolPathsBoosts = new Dictionary<string, string>()
			{
				{LootBoxData.LootBoxItem.BoostHealth.ToString(), "Prefabs/UI/Rewards/BoostHP"},
				{LootBoxData.LootBoxItem.BoostHoover.ToString(), "Prefabs/UI/Rewards/BoostHoover"},
				{LootBoxData.LootBoxItem.BoostSeeker.ToString(), "Prefabs/UI/Rewards/BoostSeeker"},
			};

			this.m_rewardSequences = new Dictionary<LootBoxData.LootBoxItem, Sequence>();
			this.m_pool = new Dictionary<string, IPool>();
			this.m_parentObjects = new Dictionary<string, GameObject>();
		}


		/// <summary>
		/// Plays the animations for the reward pop, with data required to begin the spawning sequence
		/// </summary>
		/// <param name="item"></param>
		/// <param name="itemCount"></param>
		/// <param name="spawnLocation"></param>
		public void PlayRewardCeremony(LootBoxData.LootBoxItem item, int itemCount, Vector3 spawnLocation)
		{
			// If there is a current animation pass for this item, cancel it. We dont want to collide with wrong animation pass
			if (m_rewardSequences.ContainsKey(item))
			{
				// Stopping with completion runs each tween's OnComplete callback, so items from the
				// cancelled pass are returned to the pool.
				m_rewardSequences[item].Stop(true);
			}
			// Play sound effect
			if (item == LootBoxData.LootBoxItem.Energy || item == LootBoxData.LootBoxItem.InfiniteEnergy)
			{
				m_audioService.Play2DSound("RefillStamina");
			}
			else
			{
				m_audioService.Play2DSound("GemsToCoins");
			}
			// Never spawns more than the pool capacity of 50, so a reward of 300 still animates 50
			// items.
			int itemCountCapped = Mathf.Min(k_maxItemCount, itemCount);
			string poolKey = item.ToString();
			Vector3 targetLocation = Vector3.zero;
			// Energy and boosts fly to the top-left corner, currencies to the top-right; any other
			// item logs an error and spawns nothing.
			switch (item)
			{
				case LootBoxData.LootBoxItem.Energy:
					targetLocation = m_rewardCanvasView.TopLeftPos;
					break;
				case LootBoxData.LootBoxItem.Grind:
				case LootBoxData.LootBoxItem.Premium:
					targetLocation = m_rewardCanvasView.TopRightPos;
					break;
				case LootBoxData.LootBoxItem.BoostSeeker:
				case LootBoxData.LootBoxItem.BoostHoover:
				case LootBoxData.LootBoxItem.BoostHealth:
					targetLocation = m_rewardCanvasView.TopLeftPos;
					break;
				default:
					Debug.LogError("Unhandled item type: " + poolKey);
					return;
			}
			Camera mainCam = Camera.main;
			// Viewport coordinates run 0 to 1, so the offset below places the burst near the
			// canvas centre rather than at the exact on-screen spot.
			spawnLocation = mainCam.WorldToViewportPoint(spawnLocation);
			spawnLocation = new Vector3(spawnLocation.x + m_canvasRectTransform.sizeDelta.x * 0.5f, spawnLocation.y + m_canvasRectTransform.sizeDelta.y * 0.5f, 0.0f);

			Sequence ceremonySequence = DOTween.Sequence();
			ceremonySequence.SetDelay(k_ceremonyDelay);
			for(int i = 0; i < itemCountCapped; i++)
			{
				// Grab pooled object
				PooledItem pooledItem = m_pool[poolKey].GetItem();
				// Apply spawn data
				pooledItem.m_transform.localScale = Vector3.one;
				pooledItem.m_gameObject.SetActive(true);
				RectTransform pooledRectTransform = pooledItem.m_transform as RectTransform;
				Vector3 startingLocation = spawnLocation;
				// Offsets by half the item size so the item is centred on the spawn point rather
				// than anchored at its corner.
				startingLocation.x -= pooledRectTransform.sizeDelta.x * 0.5f;
				startingLocation.y -= pooledRectTransform.sizeDelta.y * 0.5f;
				pooledItem.m_transform.position = startingLocation;
				// Define burst direction, extend outwards from centre
				Vector2 burstDirection = new Vector2(k_burstDirectionRange.GetRandomValueInBounds(), k_burstDirectionRange.GetRandomValueInBounds()) * k_burstRadiusRange.GetRandomValueInBounds();
				burstDirection.x += startingLocation.x;
				burstDirection.y += startingLocation.y;

				// Burst sequence
				Tweener burstTween = pooledItem.m_transform.DOMove(burstDirection, k_burstDuration)
					.SetEase(Ease.OutBack);
				// Ceremony sequence
				float delay = k_translateDelayRange.GetRandomValueInBounds();
				// The fly-to-target and shrink tweens share a delay so the item vanishes as it
				// arrives.
				Tweener ceremonyTween = pooledItem.m_transform.DOMove(targetLocation, k_ceremonyDuration)
					.SetEase(Ease.InCubic)
					.SetDelay(delay);
				Tweener scaleTween = pooledItem.m_transform.DOScale(Vector3.zero, k_ceremonyDuration)
					.SetEase(Ease.InBack)
					.SetDelay(delay)
					.OnComplete(() =>
					{
						// Returning to the pool happens only here, once the scale tween has
						// finished.
						pooledItem.m_gameObject.SetActive(false);
						pooledItem.ReturnToPool();
					});
				// Sequence together
				ceremonySequence.Insert(0, burstTween);
				// The ceremony starts at 0.8 seconds, when the burst ends; with the 0.3 second
				// lead-in and up to 0.1 second stagger, a pass lasts about 1.95 seconds.
				ceremonySequence.Insert(k_burstDuration, ceremonyTween);
				ceremonySequence.Insert(k_burstDuration, scaleTween);
			}
			// Replaces any sequence stopped above, so only the newest pass per item type stays
			// tracked.
			m_rewardSequences[item] = ceremonySequence;
			ceremonySequence.Play();
		}

		/// <summary>
		/// Called when we want to stop any asynchronous behaviour without destroying the object
		/// For use with returning to title when the service is not within the room, but game objects still exist
		/// </summary>
		public void StopAllSequences()
		{
			foreach(KeyValuePair<LootBoxData.LootBoxItem, Sequence> pair in m_rewardSequences)
			{
				pair.Value.Stop(true);
			}
			m_rewardSequences.Clear();
		}

		public override void OnCompleteInitialisation()
		{
			// The canvas must exist before the pools are built, because each pool parent is
			// attached under it.
			m_rewardCanvasView = CreateRewardsCanvas();
			Canvas rewardCanvas = m_rewardCanvasView.Canvas;
			m_canvasRectTransform = rewardCanvas.GetComponent<RectTransform>();
			m_audioService = GlobalDirector.Service<AudioService>();
			InitialisePool();
		}

		public override void OnUnregister()
		{
			if (m_rewardCanvasView != null)
			{
				MonoBehaviour.Destroy(m_rewardCanvasView.gameObject);
				m_rewardCanvasView = null;
			}
			StopAllSequences();
		}

		private RewardsCanvasView CreateRewardsCanvas()
		{
			GameObject canvasObj = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathRewardsCanvas);
			// The canvas outlives scene loads, so the pools and parents survive a scene change.
			GameObject.DontDestroyOnLoad(canvasObj);
			RewardsCanvasView canvasView = canvasObj.GetComponent<RewardsCanvasView>();

			return canvasView;
		}

		private void InitialisePool()
		{
			foreach (KeyValuePair<string, string> pair in k_poolPaths)
			{
				// Create parent
				GameObject parent = new GameObject(pair.Key);
				parent.transform.SetParent(m_rewardCanvasView.transform);
				m_parentObjects[pair.Key] = (parent);
				// Create factory build delegate
				var builder = this.BuildPooledItem<PooledItem>(pair.Key, pair.Value);
				// Currency and energy pools hold up to 50 items, matching the cap in
				// PlayRewardCeremony.
				m_pool[pair.Key] = new Pool<PooledItem>(pair.Key, k_maxItemCount, true, builder, parent.transform);
			}

			foreach (KeyValuePair<string, string> pair in k_poolPathsBoosts)
			{
				// Create parent
				GameObject parent = new GameObject(pair.Key);
				parent.transform.SetParent(m_rewardCanvasView.transform);
				m_parentObjects[pair.Key] = (parent);
				// Create factory build delegate
				var builder = this.BuildPooledItem<PooledItem>(pair.Key, pair.Value);
				// Boost pools hold only 5 items but share the 50 cap, so larger boost counts draw
				// more items than the pool was sized for.
				m_pool[pair.Key] = new Pool<PooledItem>(pair.Key, k_maxBoostItemCount, true, builder, parent.transform);
			}
		}


		/// <summary>
		/// Returns the factory delegate the pool calls to create each item; the dictionary argument
		/// is ignored.
		/// </summary>
		private System.Action<T, Dictionary<string, object>> BuildPooledItem<T>(string key, string prefabPath) where T : PooledItem
		{
			return (T pooledItem, Dictionary<string, object> _) =>
			{
				GameObject go = ResourceUtils.LoadAndInstantiateGameObject(prefabPath);
				go.name = key;
				go.SetActive(false);
				// Looks up the parent by key at build time, so InitialisePool must register the
				// parent before the pool is created.
				pooledItem.Initialise(go, m_parentObjects[key].transform);
			};
		}

		// For instantiation from prefab
		private const int k_maxItemCount = 50;
		private const int k_maxBoostItemCount = 5;
		private readonly Dictionary<string, string> k_poolPaths;
		private readonly Dictionary<string, string> k_poolPathsBoosts;
		
		// Animation data
		private const float k_burstDuration = 0.8f;
		private const float k_ceremonyDuration = 0.75f;
		private const float k_ceremonyDelay = 0.30f;
		private readonly RangeFloat k_translateDelayRange = new RangeFloat(0.01f, 0.1f);
		private readonly RangeFloat k_burstDirectionRange;
		private readonly RangeFloat k_burstRadiusRange;

		// Current animation passes - Key based on object type
		private Dictionary<LootBoxData.LootBoxItem, Sequence> m_rewardSequences;
		// Pool for objects that we spawn under the rewards canvas
		private Dictionary<string, IPool> m_pool;
		// Parent objects for organisational purposes and to easily deactivate all items if needed
		private Dictionary<string, GameObject> m_parentObjects;
		// Reference to main rewards canvas
		private RewardsCanvasView m_rewardCanvasView;
		// Cached canvas rect
		private RectTransform m_canvasRectTransform;
		// Audio service, for playing reward sound effects
		private AudioService m_audioService;
	} // RewardsService
} // Goth
