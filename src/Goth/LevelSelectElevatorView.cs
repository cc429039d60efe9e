/*
 * Drives one elevator in the level select scene. It shows either a wolf pup lock with a
 * "collected/required" count or the lock particle object, plays the Spine open and close
 * animations and the Animator unlock trigger, and passes clicks on through OnClicked. Initialise
 * must run before Refresh or any audio trigger, because it fetches the audio, progression and
 * first-encounter services those methods use. The Trigger* methods appear to be called from
 * animation or UI events, since nothing in the shown code calls them.
 */
using CoreFramework;
using Spine.Unity;
using TMPro;
using UnityEngine;

namespace Goth
{
    public sealed class LevelSelectElevatorView : MonoBehaviour
    {
        #region Private constants

        const string k_animationOpen = "Open";
        const string k_animationClose = "Close";
        const string k_animTriggerUnlock = "Unlock";

        #endregion Private constants

        #region Editor variables

        [SerializeField]
        private SkeletonAnimation m_skeletonAnimation;

        [SerializeField]
        private GameObject m_objectWolfPupLock;

        [SerializeField]
        private TextMeshProUGUI m_textWolfPupCount;

        [SerializeField]
        private Animator m_animator;

        [SerializeField]
        private GameObject m_particleLock;

        #endregion Editor variables

        GothAudioService m_audioService;
        ProgressionService m_progressionService;

        CoreFramework.FirstEncounterService m_encounterService;
        /// <summary>
        /// This builder is reused by each Refresh to compose the count text.
        /// </summary>
        System.Text.StringBuilder m_stringBuilder = new System.Text.StringBuilder();

        #region Public Functions

        public System.Action OnClicked;

        #region MonoBehaviour methods
        /// <summary>
        /// A Cyrillic font is applied to the count text only when the language service supplies
        /// one; otherwise the prefab's font stays.
        /// </summary>
        void Awake()
        {
            var fontAsset = CoreFramework.GlobalDirector.Service<CoreFramework.LanguageService>().GetCyrillicFont();
            if (fontAsset != null)
            {
                m_textWolfPupCount.font = fontAsset;
            }
        }
        #endregion MonoBehaviour methods
        public void Initialise(bool displayLock)
        {
            // This becomes null if the registered AudioService is not a GothAudioService, so every
            // sound call below relies on that concrete type.
            m_audioService = CoreFramework.GlobalDirector.Service<CoreFramework.AudioService>() as GothAudioService;
            m_progressionService = CoreFramework.GlobalDirector.Service<ProgressionService>();
            m_encounterService = CoreFramework.GlobalDirector.Service<CoreFramework.FirstEncounterService>();

            UpdateLockVisibility(displayLock);
        }

        /// <summary>
        /// The lock is hidden when two conditions hold: the pups collected reach the requirement,
        /// which is capped at 3, and the "CompleteZone_N" encounter has been recorded at least
        /// twice. Zone 4 always hides the lock. For example, zone 2 with 2 collected and a
        /// requirement of 5 caps the requirement to 3 and shows "2/3". With 3 collected and two
        /// completions, the lock is hidden.
        /// </summary>
        public void Refresh(int zoneNumber)
        {
            if (zoneNumber == 4)
            {
                UpdateLockVisibility(false);
                return;
            }

            int unlockRequirement = 0;
            int numCollected = 0;
            m_progressionService.GetZoneWolfPupCollection(zoneNumber, out numCollected, out unlockRequirement);
            unlockRequirement = Mathf.Min(unlockRequirement, 3);

            // For zone 2 this builds "CompleteZone_2", the encounter key counted below.
            string eventCode = string.Format("CompleteZone_{0}", zoneNumber);
            int numTimesCompletedZone = m_encounterService.GetNumberOfTimesEcountered(eventCode);

            bool shouldUnlock = numCollected >= unlockRequirement && numTimesCompletedZone >= 2; 
            if (shouldUnlock)
            {
                UpdateLockVisibility(false);
                return;
            }

            UpdateLockVisibility(true);
            // Setting Length to 0 clears the reused builder so the previous count does not carry
            // over.
            m_stringBuilder.Length = 0;
            m_stringBuilder.Append(numCollected.ToString());
            m_stringBuilder.Append("/");
            m_stringBuilder.Append(unlockRequirement.ToString());
            m_textWolfPupCount.text = m_stringBuilder.ToString();
        }

        public void TriggerUnlockCeremony()
        {
            m_animator.SetTrigger(k_animTriggerUnlock);
        }

        public void TriggerOpen()
        {
            m_skeletonAnimation.AnimationState.SetAnimation(0, k_animationOpen, false);
            m_audioService.Play2DSound("ElevatorDing");
            m_audioService.Play2DSound("ElevatorDoorOpen");
        }

        public void TriggerClose()
        {
            m_skeletonAnimation.AnimationState.SetAnimation(0, k_animationClose, false);
        }

        /// <summary>
        /// The positive select sound plays before OnClicked is raised.
        /// </summary>
        public void TriggerClicked()
        {
            m_audioService.Play2DSound("ButtonSelect_Positive");
            OnClicked.SafeInvoke();
        }

        public void TriggerAudioWolfPup()
        {
            m_audioService.Play2DSound("LootBoxItemAward");
        }

        public void TriggerAudioLockBreak()
        {
            m_audioService.Play2DSound("DoorLockBreak");
        }

        /// <summary>
        /// The lock object and the lock particle object are always set to opposite active states.
        /// </summary>
        private void UpdateLockVisibility(bool isLockVisible)
        {
            m_objectWolfPupLock.SetActive(isLockVisible);
            m_particleLock.SetActive(!isLockVisible);
        }

        #endregion Public Functions
    }
}
