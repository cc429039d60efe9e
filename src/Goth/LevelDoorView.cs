/*
 * Drives one level-select door. Refresh stores the level number and its unlocked flag. SetUnlocked
 * then reads the level's saved progress and content data to set the number text, star images,
 * lantern, lock, panels, collectible icons and character door art. Clicks go through
 * TriggerDoorClicked, which plays a positive or negative sound and raises OnDoorClicked only for
 * unlocked doors. TriggerUnlockCeremony and TriggerStarsCeremony replay unlocking and star
 * awarding with particles, animator triggers and sounds; the star ceremony runs as a coroutine and
 * reports back through a callback. Refresh must run before any method that plays sound, because it
 * fills the audio service field that every door shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    public sealed class LevelDoorView : MonoBehaviour
    {
        public delegate void LevelDoorDelegate(int levelNumber);
        /// <summary>
        /// Fired only for unlocked doors, after the positive select sound plays, with the level
        /// number stored by Refresh.
        /// </summary>
        public event LevelDoorDelegate OnDoorClicked;

        public int LevelNumber
        {
            get { return m_levelNumber; }
        }

        [SerializeField]
        TextMeshProUGUI m_textLevelNumber;

        [SerializeField]
        GameObject m_objectLock;

        /// <summary>
        /// The complete and incomplete star images are indexed in step with each other and with
        /// m_animatorsStars. SetUnlocked and ForceDisableStars read indices 0 to 2, so each list
        /// needs at least three entries.
        /// </summary>
        [SerializeField]
        List<Image> m_imageCompleteStars;

        [SerializeField]
        List<Image> m_imageIncompleteStars;

        [SerializeField]
        List<Animator> m_animatorsStars;

        [SerializeField]
        GameObject m_objectLanternOn;

        [SerializeField]
        GameObject m_objectLanternOff;

        [SerializeField]
        ParticleSystem m_particleLantern;

        [SerializeField]
        ParticleSystem m_particleLock;

        [SerializeField]
        GameObject m_objectDoorPanelLocked;

        [SerializeField]
        GameObject m_objectDoorPanelUnocked;

        [SerializeField]
        GameObject m_doorObjectRegular;

        [SerializeField]
        GameObject m_doorObjectCharacter;

        [SerializeField]
        GameObject m_objectUniqueCollectibleHint;

        [SerializeField]
        GameObject m_objectUniqueCollectibleCollected;

        [SerializeField]
        RectTransform m_containerCharacterPortrait;

        [SerializeField]
        List<ParticleSystem> m_particles;

        const string k_triggerAnimBurst = "Burst";
        /// <summary>
        /// Start colour given to every particle system in m_particles when the door is highlighted,
        /// replacing any character colour set earlier.
        /// </summary>
        readonly ParticleSystem.MinMaxGradient k_colourActiveDoor =
            new ParticleSystem.MinMaxGradient(new Color(1f, 1f, 0.49f, 0.14f), new Color(0.76f, 0.65f, 0.31f, 0.16f));
        /// <summary>
        /// Resource paths of portrait prefabs, instantiated under m_containerCharacterPortrait for
        /// levels tied to one character. A type with no entry logs an error and shows no portrait.
        /// </summary>
        readonly Dictionary<PlayerType, string> k_characterPortraits = new Dictionary<PlayerType, string>
        {
            { PlayerType.Mavis, "Prefabs/LevelSelect/DoorCharacterPortraitMavis" },
            { PlayerType.Hank, "Prefabs/LevelSelect/DoorCharacterPortraitHank" },
            { PlayerType.Pedro, "Prefabs/LevelSelect/DoorCharacterPortraitPedro" },
            { PlayerType.Wendy, "Prefabs/LevelSelect/DoorCharacterPortraitWendy" }
        };
        /// <summary>
        /// Particle start colours for character doors. As with the portrait table, a type with no
        /// entry logs an error instead of throwing.
        /// </summary>
        readonly Dictionary<PlayerType, ParticleSystem.MinMaxGradient> m_characterParticleColours = new Dictionary<PlayerType, ParticleSystem.MinMaxGradient>
        {
            { PlayerType.Mavis, new ParticleSystem.MinMaxGradient(new Color(1f, 0.09f, 0.09f, 0.4f), new Color(1f, 0f, 0f, 0.14f)) },
            { PlayerType.Pedro, new ParticleSystem.MinMaxGradient(new Color(1f, 0.53f, 0.09f, 0.4f), new Color(1f, 0.27f, 0f, 0.14f)) },
            { PlayerType.Hank, new ParticleSystem.MinMaxGradient(new Color(0.09f, 1f, 0.89f, 0.4f), new Color(0f, 1f, 0.71f, 0.14f)) },
            { PlayerType.Wendy, new ParticleSystem.MinMaxGradient(new Color(1f, 0.09f, 1f, 0.4f), new Color(1f, 0f, 0.81f, 0.14f)) }
        };

        /// <summary>
        /// Portrait instance currently shown. It is destroyed and replaced only when the level's
        /// player type differs from m_currentCharacterType.
        /// </summary>
        GameObject m_objectCharacterPortrait;
        PlayerType m_currentCharacterType;

        int m_levelNumber;
        /// <summary>
        /// Written only by Refresh. SetUnlocked changes the visuals but not this flag, so clicks
        /// follow the state from the last Refresh.
        /// </summary>
        bool m_unlocked;

        /// <summary>
        /// Static, so one lookup in Refresh serves every door instance.
        /// </summary>
        static GothAudioService m_audioService = null;

        void Awake()
        {
            // Swaps the level number font only when the language service supplies a Cyrillic font;
            // otherwise the serialized font stays.
            var cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null)
            {
                m_textLevelNumber.font = cyrillicFont;
            }
        }

        public void Refresh(int levelNumber, ProgressionService progressionService)
        {
            // Fetched lazily here rather than in Awake. TriggerDoorClicked, SetUnlocked with audio
            // and the star ceremony all use it, so they rely on Refresh having run on at least one
            // door.
            if (m_audioService == null)
                m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;

            m_levelNumber = levelNumber;
            m_unlocked = progressionService.IsLevelUnlocked(m_levelNumber);

            SetUnlocked(m_unlocked, progressionService);
        }

        public void TriggerDoorClicked()
        {
            if (m_unlocked)
            {
                m_audioService.Play2DSound("ButtonSelect_Positive");
                if (OnDoorClicked != null)
                {
                    OnDoorClicked(m_levelNumber);
                }
            }
            else
            {
                m_audioService.Play2DSound("ButtonSelect_Negative");
            }
        }

        public void SetUnlocked(bool state, ProgressionService progressionService, bool triggerAudio = false)
        {
            ProgressionLevelData levelProgressData = null;
            // A level with no saved entry leaves levelProgressData null. Below, that means zero
            // stars, and the collectible hint shows if the level has one.
            if (progressionService.ProgressionData.m_levelData.ContainsKey(m_levelNumber))
            {
                levelProgressData = progressionService.ProgressionData.m_levelData[m_levelNumber];
            }

            LevelContentData levelContentsData = progressionService.LevelContentsTable.GetData(m_levelNumber);

            m_textLevelNumber.text = m_levelNumber.ToString();

            var stars = 0;
            if (levelProgressData != null)
            {
                stars = levelProgressData.m_stars;
            }

            // Example: with 2 stars, complete images 0 and 1 and incomplete image 2 are enabled.
            // With no progress, all three show as incomplete.
            for (var i = 0; i < 3; ++i)
            {
                m_imageCompleteStars[i].enabled = i < stars;
                m_imageIncompleteStars[i].enabled = i >= stars;
            }

            m_objectLanternOn.SetActive(state);
            m_objectLanternOff.SetActive(!state);
            if (state)
            {
                m_particleLantern.Play();
            }
            else
            {
                m_particleLantern.Stop();
            }

            m_objectLock.SetActive(!state);
            m_objectDoorPanelLocked.SetActive(!state);
            m_objectDoorPanelUnocked.SetActive(state);

            // With saved progress, the hint shows until m_wolfPup is set and the collected icon
            // shows after. Without progress, only the hint can show, and only if the level has a
            // unique collectible.
            var uniqueCollectible = progressionService.LevelContentsTable.GetData(m_levelNumber).m_uniqueCollectible;
            if (levelProgressData != null)
            {
                if (uniqueCollectible)
                {
                    m_objectUniqueCollectibleHint.SetActive(!levelProgressData.m_wolfPup);
                    m_objectUniqueCollectibleCollected.SetActive(levelProgressData.m_wolfPup);
                }
                else
                {
                    m_objectUniqueCollectibleHint.SetActive(false);
                    m_objectUniqueCollectibleCollected.SetActive(false);
                }
            }
            else
            {
                m_objectUniqueCollectibleHint.SetActive(uniqueCollectible);
                m_objectUniqueCollectibleCollected.SetActive(false);
            }

            RefreshCharacterDoorVisuals(levelContentsData);

            // Audio is opt-in. Within this class, only TriggerUnlockCeremony passes true.
            if (triggerAudio)
            {
                m_audioService.Play2DSound("EnergyBurst");
                m_audioService.Play2DSound("DoorLockBreak");
            }
        }

        /// <summary>
        /// Order matters here. SetUnlocked stops m_particles or replays them with the character
        /// colour, so TriggerHighlightDoor runs last to leave them playing in the active-door
        /// colour.
        /// </summary>
        public void TriggerUnlockCeremony(ProgressionService progressionService)
        {
            m_particleLock.Play();

            SetUnlocked(true, progressionService, true);

            TriggerHighlightDoor();
        }

        public void TriggerHighlightDoor()
        {
            // The colour is set before Play, so each system starts in the highlight colour.
            foreach (var particles in m_particles)
            {
                var main = particles.main;
                main.startColor = k_colourActiveDoor;
                particles.Play();
            }
        }

        /// <summary>
        /// Shows three empty stars whatever the saved progress says. This gives a blank starting
        /// state for DoStarsCeremony, which only enables complete images and never disables
        /// incomplete ones.
        /// </summary>
        public void ForceDisableStars()
        {
            for (var i = 0; i < 3; ++i)
            {
                m_imageCompleteStars[i].enabled = false;
                m_imageIncompleteStars[i].enabled = true;
            }
        }

        public void TriggerStarsCeremony(ProgressionService progressionService, Action callback)
        {
            // Unity runs the coroutine up to its first yield inside StartCoroutine. With zero
            // stars, the callback therefore fires before this method returns.
            StartCoroutine(DoStarsCeremony(progressionService, callback));
        }

        void RefreshCharacterDoorVisuals(LevelContentData levelContentsData)
        {
            // PlayerType.All shows the regular door; any other type shows the character door.
            m_doorObjectRegular.SetActive(levelContentsData.m_playerType == PlayerType.All);
            m_doorObjectCharacter.SetActive(levelContentsData.m_playerType != PlayerType.All);

            // Rebuilds the portrait only when the type changes, so refreshing the same door again
            // doesn't instantiate it again.
            if (m_currentCharacterType != levelContentsData.m_playerType)
            {
                m_currentCharacterType = levelContentsData.m_playerType;

                if (m_objectCharacterPortrait != null)
                {
                    // DestroyImmediate removes the old portrait at once, before a new one is
                    // instantiated into the same container.
                    DestroyImmediate(m_objectCharacterPortrait);
                    m_objectCharacterPortrait = null;
                }

                if (levelContentsData.m_playerType != PlayerType.All)
                {
                    if (!k_characterPortraits.ContainsKey(m_currentCharacterType))
                    {
                        Debug.LogErrorFormat("No door portrait found for character: {0}", m_currentCharacterType);
                    }
                    else
                    {
                        m_objectCharacterPortrait = ResourceUtils.LoadAndInstantiateGameObject(k_characterPortraits[m_currentCharacterType], m_containerCharacterPortrait);
                    }
                }
            }

            // Regular doors stop their particles. Character doors play them tinted with the
            // character's colour.
            if (levelContentsData.m_playerType == PlayerType.All)
            {
                foreach (var particles in m_particles)
                {
                    particles.Stop();
                }
            }
            else
            {
                if (!m_characterParticleColours.ContainsKey(m_currentCharacterType))
                {
                    Debug.LogErrorFormat("No door particle colours found for character: {0}", m_currentCharacterType);
                }
                else
                {
                    foreach (var particles in m_particles)
                    {
                        particles.Play();
                        var main = particles.main;
                        main.startColor = m_characterParticleColours[m_currentCharacterType];
                    }
                }
            }
        }

        IEnumerator DoStarsCeremony(ProgressionService progressionService, Action callback)
        {
            // The indexer throws if the level has no progress entry, so the ceremony must only run
            // for a level with saved data. m_stars must also not exceed the number of star images
            // and animators.
            var levelProgressData = progressionService.ProgressionData.m_levelData[m_levelNumber];

            for (var i = 0; i < levelProgressData.m_stars; ++i)
            {
                m_imageCompleteStars[i].enabled = true;

                m_animatorsStars[i].SetTrigger(k_triggerAnimBurst);

                // The sound is picked by star index; stars past the third play none.
                if (i == 0)
                {
                    m_audioService.Play2DSound("LevelCompleteStar_1");
                }
                else if (i == 1)
                {
                    m_audioService.Play2DSound("LevelCompleteStar_2");
                }
                else if (i == 2)
                {
                    m_audioService.Play2DSound("LevelCompleteStar_3");
                }

                // Waits 0.4 seconds per star, so three stars reach the callback after about 1.2
                // seconds.
                yield return new WaitForSeconds(0.4f);
            }

            callback();
        }
    }
}
