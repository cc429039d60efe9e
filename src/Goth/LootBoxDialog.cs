/*
 * Shows the contents of an opened loot box and walks the player through it. Initialise picks the
 * box artwork from the box id, creates the reward prefab under the contents transform and builds
 * its count label. OnPresenting shows the closed box with a pulsing tap prompt, and OpenBox
 * switches to the open state. Each Confirm then shrinks the current reward and shows the next one,
 * or dismisses after the last. On dismissal, currency rewards are handed to RewardsService and a
 * loot-box-opened notification is posted.
 */
using System.Collections.Generic;
using System.Text;
using CoreFramework;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Goth
{
	public sealed class LootBoxDialog : GothDialogView
	{
		/// <summary>
		/// Rotating about Z spins the god rays in the screen plane.
		/// </summary>
		readonly Vector3 k_rotationAxis = new Vector3(0, 0, 1);

		const string k_keyTimed = "Timed";
		/// <summary>
		/// Substrings looked for in LootBoxData.m_id to choose the box artwork; Keys is tested
		/// before Premium, and any other id gets the timed artwork.
		/// </summary>
		const string k_keyKeys = "Keys";
		const string k_keyPremium = "Premium";

		/// <summary>
		/// State names passed to m_stateComponent; OnBackButtonPressed compares against k_openState
		/// to decide whether the box is still closed.
		/// </summary>
		const string k_openState = "Open";
		const string k_closedState = "Closed";

		/// <summary>
		/// The prompt grows to 1.1 over 0.5 s and yoyos back, so one full pulse takes one second.
		/// </summary>
		const float k_breatheScale = 1.1f;
		const float k_breatheDuration = 0.5f;
		/// <summary>
		/// Degrees per second, because Update multiplies by Time.deltaTime.
		/// </summary>
		const float k_rotationSpeed = 10f;
		const float k_ceremonyDuration = 0.5f;
		const float k_localZ = 0f;

		[SerializeField]
		GameObject m_lootBoxImageTimed = null;
		[SerializeField]
		GameObject m_lootBoxImageKeys = null;
		[SerializeField]
		GameObject m_lootBoxImagePremium = null;

		[SerializeField]
		TextMeshProUGUI m_textContents = null;
		[SerializeField]
		TextMeshProUGUI m_textTapToOpen = null;

		[SerializeField]
		Transform m_chestTransform = null;
		[SerializeField]
		Transform[] m_godRayTransforms = null;

		[SerializeField]
		ParticleSystem m_openParticles = null;
		[SerializeField]
		ParticleSystem m_closedParticles = null;
		[SerializeField]
		Transform m_contentsTransform = null;

		[SerializeField]
		StateComponent m_stateComponent = null;

		/// <summary>
		/// Resources paths per item type; InfiniteEnergy reuses the Energy prefab, and an item type
		/// missing here makes the lookup in Initialise throw.
		/// </summary>
		readonly Dictionary<LootBoxData.LootBoxItem, string> k_itemPrefabPaths = new Dictionary<LootBoxData.LootBoxItem, string>()
		{
			{ LootBoxData.LootBoxItem.Grind, "Prefabs/UI/LootBoxRewards/Grind" },
			{ LootBoxData.LootBoxItem.Premium, "Prefabs/UI/LootBoxRewards/Premium" },
			{ LootBoxData.LootBoxItem.BoostHealth, "Prefabs/UI/LootBoxRewards/BoostHealth" },
			{ LootBoxData.LootBoxItem.BoostSeeker, "Prefabs/UI/LootBoxRewards/BoostSeeker" },
			{ LootBoxData.LootBoxItem.BoostHoover, "Prefabs/UI/LootBoxRewards/BoostHoover" },
			{ LootBoxData.LootBoxItem.Energy, "Prefabs/UI/LootBoxRewards/Energy" },
			{ LootBoxData.LootBoxItem.InfiniteEnergy, "Prefabs/UI/LootBoxRewards/Energy" },
			{ LootBoxData.LootBoxItem.Key, "Prefabs/UI/LootBoxRewards/Key" },
		};

		/// <summary>
		/// True while the shrink sequence runs; Confirm ignores input until its OnComplete clears
		/// it.
		/// </summary>
		bool m_ceremonyPlaying = false;
		int m_rewardIndex = 0;
		RewardsService m_rewardsService = null;
		Tweener m_tapBreathTween = null;
		Sequence m_rewardSequence = null;

		List<RewardData> m_rewards = new List<RewardData>();
		RewardData m_activeReward;

		/// <summary>
		/// Reused for every label and cleared by setting Length to 0.
		/// </summary>
		StringBuilder m_stringBuilder = new StringBuilder();

		protected override void Awake()
		{
			base.Awake();
			// The Cyrillic font replaces both labels' fonts only when LanguageService returns one;
			// otherwise the prefab fonts stay.
			TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
			if (cyrillicFont != null)
			{
				m_textContents.font = cyrillicFont;
				m_textTapToOpen.font = cyrillicFont;
			}
		}

		void OnDestroy()
		{
			// The breathing tween loops forever, so it has to be stopped explicitly.
			TweenUtils.Stop(m_tapBreathTween);
		}

		void Update()
		{
			foreach (Transform rayTransform in m_godRayTransforms)
            {
				// Scaling by deltaTime keeps the speed frame-rate independent: at 60 fps each ray
				// turns about 0.17 degrees per frame.
				Vector3 rotation_per_tick = k_rotationAxis * k_rotationSpeed * Time.deltaTime;
				rayTransform.Rotate(rotation_per_tick);
			}
		}

		protected override void OnPresenting()
		{
			// Every presentation starts with the box closed.
			m_stateComponent.SetState(k_closedState);
			PlayBreathingTween();

			if (m_rewardsService == null)
			{
				// Fetched on first presentation; SendRewards uses it during dismissal, so
				// presenting must come first.
				m_rewardsService = GlobalDirector.Service<RewardsService>();
			}
		}

		protected override void OnDismissing()
		{
			TweenUtils.Stop(m_tapBreathTween);
			m_closedParticles.Play();
			m_openParticles.Stop();
			// Currency ceremonies are triggered before the notification is posted.
			SendRewards();
			GlobalDirector.Service<NotificationService>().PostNotification(GothNotifications.k_lootBoxOpened);
		}

		public void Initialise(LootBoxData data, LootBoxContentsData rewardItem)
		{
			// Destroy is deferred until the end of the frame, so the child indices stay valid
			// throughout this loop.
			for (int childCount = m_contentsTransform.childCount, i = 0; i < childCount; i++)
			{
				Destroy(m_contentsTransform.GetChild(i).gameObject);
			}

			m_rewards.Clear();

			if (data.m_id.Contains(k_keyKeys))
			{
				m_lootBoxImageTimed.SetActive(false);
				m_lootBoxImageKeys.SetActive(true);
				m_lootBoxImagePremium.SetActive(false);
			}
			else if (data.m_id.Contains(k_keyPremium))
			{
				m_lootBoxImageTimed.SetActive(false);
				m_lootBoxImageKeys.SetActive(false);
				m_lootBoxImagePremium.SetActive(true);
			}
			else
			{
				m_lootBoxImageTimed.SetActive(true);
				m_lootBoxImageKeys.SetActive(false);
				m_lootBoxImagePremium.SetActive(false);
			}

			// The prefab starts at zero scale and only the active reward is raised to full scale
			// below.
			GameObject rewardObject = ResourceUtils.LoadAndInstantiateGameObject(k_itemPrefabPaths[rewardItem.m_itemType], m_contentsTransform);
			rewardObject.transform.localScale = Vector3.zero;

			m_stringBuilder.Length = 0;
			// A label is built only for counts above 1; a single item shows empty text, as does an
			// IAP type with no sprite entry. Example: 50 Grind gives "50 " followed by the sprite
			// tag.
			if (rewardItem.m_count > 1)
			{
				IAPType iapType = IAPData.LootBoxItemToIAP(rewardItem.m_itemType);

				if (!IAPData.k_iapTypeSprites.ContainsKey(iapType))
				{
					Debug.LogErrorFormat("Unhandled iap type: {0}", iapType);
				}
				else
				{
					if (iapType == IAPType.InfiniteEnergy)
					{
						// For InfiniteEnergy the count is formatted as a duration and followed by
						// the infinity sign.
						m_stringBuilder.Append(TimeUtils.GetFormattedTimeTrimmed(rewardItem.m_count));
						m_stringBuilder.Append(" ");
						m_stringBuilder.Append("∞");
					}
					else
					{
						m_stringBuilder.Append(rewardItem.m_count);
					}

					m_stringBuilder.Append(" ");
					TextUtils.AppendSprite(m_stringBuilder, "UI", IAPData.k_iapTypeSprites[iapType]);
				}
			}

			var currentReward = new RewardData
			{
				m_rewardItem = rewardObject,
				m_lootBoxItem = rewardItem.m_itemType,
				m_count = rewardItem.m_count,
				m_displayText = m_stringBuilder.ToString()
			};

			m_rewards.Add(currentReward);

			// Initialise adds exactly one reward, so the first and only reward is shown
			// immediately.
			m_rewardIndex = 0;
			m_activeReward = m_rewards[m_rewardIndex];

			m_textContents.text = m_activeReward.m_displayText;
			m_activeReward.m_rewardItem.SetActive(true);
			m_activeReward.m_rewardItem.transform.localScale = Vector3.one;
		}

		public void Confirm()
		{
			if (!m_ceremonyPlaying)
			{
				m_audioService.Play2DSound("ButtonSelect_Positive");
				DisplayNextReward();
			}   
		}

		public void OpenBox()
		{
			// Logs one uiInteraction event; UILocation becomes "lootBox_open".
			m_analyticsService.LogParameter("missionID", "NA");
			m_analyticsService.LogParameter("missionName", "hotelOverview");
			m_analyticsService.LogParameter("missionType", "regular");
			m_analyticsService.LogParameter("UIAction", "click");
			const string UIName = "open";
			m_analyticsService.LogParameter("UIName", UIName);
			string UILocation = string.Format("{0}_{1}", "lootBox", UIName);
			m_analyticsService.LogParameter("UILocation", UILocation);
			m_analyticsService.LogParameter("UIType", "button");
			m_analyticsService.LogEvent("uiInteraction");

			m_audioService.Play2DSound("ButtonSelect_Positive");
			m_stateComponent.SetState(k_openState);
			m_audioService.Play2DSound("LootBoxItemAward");
			m_openParticles.Play();
		}

		void DisplayNextReward()
		{
			// Stops any earlier sequence so two OnComplete callbacks cannot both advance the
			// index.
			TweenUtils.Stop(m_rewardSequence);

			m_rewardSequence = DOTween.Sequence();

			Tweener closeRewardTween = m_activeReward.m_rewardItem.transform.DOScale(0, k_ceremonyDuration);
			closeRewardTween.SetEase(Ease.InBack);
			m_rewardSequence.Append(closeRewardTween);

			// With the single reward from Initialise, the index goes from 0 to 1, which equals the
			// count, so the dialog dismisses.
			m_rewardSequence.OnComplete(()=>
			{
				m_ceremonyPlaying = false;
				m_rewardIndex++;
				if (m_rewardIndex < m_rewards.Count)
				{
					m_activeReward = m_rewards[m_rewardIndex];
					m_textContents.text = m_activeReward.m_displayText;
					m_activeReward.m_rewardItem.SetActive(true);
					m_activeReward.m_rewardItem.transform.localScale = Vector3.one;

					m_openParticles.Play();
					m_audioService.Play2DSound("LootBoxItemAward");
				}
				else
				{
					TriggerDismiss();
				}
			});

			m_ceremonyPlaying = true;
		}

		void PlayBreathingTween()
		{
			TweenUtils.Stop(m_tapBreathTween);

			// Resetting the scale first makes the yoyo run between 1 and 1.1 even if an earlier
			// tween was stopped mid-pulse.
			m_textTapToOpen.transform.localScale = Vector3.one;

			m_tapBreathTween = m_textTapToOpen.transform.DOScale(k_breatheScale, k_breatheDuration);
			m_tapBreathTween.SetEase(Ease.OutSine);
			// A loop count of -1 repeats the tween indefinitely.
			m_tapBreathTween.SetLoops(-1, LoopType.Yoyo);
		}

		void SendRewards()
		{
			Vector3 pos = m_contentsTransform.position;
			RectTransform rTransform = m_contentsTransform as RectTransform;
			// Shifts the contents position by half the rect's sizeDelta on each axis and fixes Z
			// at k_localZ.
			pos.x -= rTransform.sizeDelta.x * 0.5f;
			pos.y -= rTransform.sizeDelta.y * 0.5f;
			pos.z = k_localZ;

			for (int i = 0; i < m_rewards.Count; i++)
			{
				// Only Energy, Grind and Premium are passed to PlayRewardCeremony. The deposit
				// itself is done by LootBoxService.RewardLootBoxItem before the dialog is pushed.
				switch (m_rewards[i].m_lootBoxItem)
				{
					case LootBoxData.LootBoxItem.Energy:
					case LootBoxData.LootBoxItem.Grind:
					case LootBoxData.LootBoxItem.Premium:
						m_rewardsService.PlayRewardCeremony(m_rewards[i].m_lootBoxItem, m_rewards[i].m_count, pos);
						break;
				}
			}
		}

		protected override void OnBackButtonPressed()
		{
			// Back presses are ignored until the dialog is revealed. After that, the first press
			// opens the box and later presses act as Confirm.
			if (!IsRevealed())
			{
				return;
			}

			if (m_stateComponent.GetCurrentState() != k_openState)
			{
				OpenBox();
			}
			else
			{
				Confirm();
			}
		}

		/// <summary>
		/// Per-reward display data; m_activeReward holds a copy, but m_rewardItem still refers to
		/// the same GameObject.
		/// </summary>
		struct RewardData
		{
			public GameObject m_rewardItem;
			public string m_displayText;
			public LootBoxData.LootBoxItem m_lootBoxItem;
			public int m_count;
		}
	}
}
