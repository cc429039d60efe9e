/*
 * Runs the end-of-level success screen in stages that an outside controller calls in turn. Refresh
 * caches the controller and the score, collect and time objectives, and logs what each objective
 * still lacked. TriggerHighlight closes a shader vignette onto a focus point and then calls back,
 * and TriggerReveal shows the panel and fades the vignette out. The remaining Trigger methods
 * start animations and sounds, fill in score, coins, heads and wolfpup state, and chain the stars
 * into either the wolfpups or the confetti and buttons. Later steps read what Refresh stored, so
 * Refresh must run first. A rewarded ad deposits the collected grind again and scrolls the coin
 * text to double.
 */
namespace Goth
{
    using System;
    using System.Collections.Generic;
    using CoreFramework;
    using DG.Tweening;
    using Spine.Unity;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    
    public sealed class SuccessUIView : MonoBehaviour
    {
        // Shader Params
        private const string k_shaderParamPosX = "_TargetPosX";
        private const string k_shaderParamPosY = "_TargetPosY";
        private const string k_shaderParamStartFade = "_StartFade";
        private const string k_shaderParamFadeSize = "_FadeSize";
        
        // Tweening
        private const float k_initialFadeDelay = 2f;
        /// <summary>
        /// Gap between the first and second vignette pulls. With the 2 s initial delay and the 0.7
        /// s first fade, the second fade begins at 3.35 s.
        /// </summary>
        private const float k_secondFadeDelay = 0.65f;
        private const float k_firstFadeDuration = 0.7f;
        private const float k_secondFadeDuration = 0.5f;    
        /// <summary>
        /// Start fade and fade size that the vignette begins at in TriggerHighlight. The first pull
        /// tweens both to the mid values, and the second pull takes start fade on down to 0.
        /// </summary>
        private const float k_initialStartFade = 1.5f;
        private const float k_midStartFade = 0.2f;
        private const float k_initialFadeSize = 0.5f;
        private const float k_midFadeSize = 0.1f;
        private const float k_fadeRevealDelay = 0.15f;
        private const float k_fadeRevealDuration = 0.2f;
        /// <summary>
        /// Length of the score count-up from 0 to the final score in TriggerShowScore.
        /// </summary>
        private const float k_durationScoreTween = 0.75f;
        private const int k_targetTimeFontSize = 30;

        // Animation
        private const string k_animationWinCelebration = "WinCelebration";

        // Numeric Scroll
        private DG.Tweening.Tweener m_numericScrollTween;
        /// <summary>
        /// Length of the coin-text scroll that TweenToAmount runs after a rewarded ad.
        /// </summary>
        private const float k_numericTweenTime = 0.2f;

        // UI Pieces, we run the different parts of ths UI through their own controllers
        [SerializeField]
        private GameObject m_objectSuccessUI;
        [SerializeField]
        private GameObject m_objectBackground;
        [SerializeField]
        private GameObject m_objectVignette;
        
        [SerializeField]
        private Camera m_camera;
        [SerializeField]
        private SuccessUIStarsView m_starsUI;
        [SerializeField]
        private Image m_vignetteImage;
        [SerializeField]
        private CanvasGroup m_vignetteCanvasGroup;
        [SerializeField]
        private Animator m_animator;
        [SerializeField]
        private Animator m_animatorWolfpup;
        [SerializeField]
        private Animator m_animatorButtons;

        [SerializeField]
        private SkeletonAnimation m_skeletonMariachi;
        
        [SerializeField]
        private TextMeshProUGUI m_textLevelTitle;

        // Objects
        [SerializeField]
        [Header("Objects")]
        private GameObject m_objectHighScore;
        [SerializeField]
        private GameObject m_objectScore;
        [SerializeField]
        private GameObject m_objectScoreTarget;
        [SerializeField]
        private GameObject m_objectIconWolfpup;
        [SerializeField]
        private List<GameObject> m_objectsWolfpupCollected;
        [SerializeField]
        private List<GameObject> m_objectsWolfpupUncollected;
        [SerializeField]
        private GameObject m_objectStatShrunkenHeads;
        [SerializeField]
        private GameObject m_objectStatsContainer;
        [SerializeField]
        private GameObject m_objectScoreIcon;
        [SerializeField]
        private GameObject m_objectNavigationButtons;
        [SerializeField]
        private GameObject m_objectHeadsHolder;
        [SerializeField]
        private GameObject m_doubleGrindButton;

        // Texts
        [SerializeField]
        [Header("Texts")]
        private TextMeshProUGUI m_textScoreSingle;
        [SerializeField]
        private TextMeshProUGUI m_textScoreWithTarget;
        [SerializeField]
        private TextMeshProUGUI m_textScoreTarget;
        [SerializeField]
        private TextMeshProUGUI m_textCoins;
        [SerializeField]
        private TextMeshProUGUI m_textShrunkenHeads;

        // Particle Systems
        [SerializeField]
        [Header("Particles")]
        private List<ParticleSystem> m_particlesConfetti;

        // backing fields
        private SuccessUIController m_controller;
        /// <summary>
        /// Shared by TriggerHighlight and TriggerReveal. Each one stops the previous sequence
        /// before it builds a new one.
        /// </summary>
        private Sequence m_sequenceFade;
        private Sequence m_sequenceScoreTween;
        
        // Sub Objectives
        private SubObjectiveScore m_objectiveScore;
        private SubObjectiveCollect m_objectiveCollect;
        private SubObjectiveTime m_objectiveTime;
        
        // Precalcualted Shader Parameters
        private static int m_keyShaderPositionX;
        private static int m_keyShaderPositionY;
        private static int m_keyShaderStartFade;
        private static int m_keyShaderFadeSize;

        /// <summary>
        /// Hash of the TriggerPlay parameter, used for the panel, wolfpup and button animators
        /// alike.
        /// </summary>
        private static int m_animationIDTriggerPlay;

        /// <summary>
        /// Player bank looked up in Awake. OnAdClosed deposits into its Grind currency.
        /// </summary>
        private BankAccount m_account;
        private AnalyticsService m_analyticsService;
        private AdsService m_adsService;
        private GothAudioService m_audioServiceInstance;
        /// <summary>
        /// Handle to the looping tally sound. It is non-null only from the moment TriggerShowScore
        /// starts it until the score tween completes, and the pause and resume handlers mute and
        /// unmute it.
        /// </summary>
        private AudioAdapter m_scoreLoopingAudio;

        /// <summary>
        /// Looks the audio service up on first use and subscribes the pause and resume handlers at
        /// that moment, so they are attached once. OnDestroy detaches them only if this lookup ever
        /// happened.
        /// </summary>
        private GothAudioService m_audioService    // lazy accessor to copy the pattern
        {
            get
            {
                if (m_audioServiceInstance == null)
                {
                    // find the audio service from the locator
                    m_audioServiceInstance = GlobalDirector.Service<AudioService>() as GothAudioService;
                    m_audioServiceInstance.OnAudioPaused += OnAudioPaused;
                    m_audioServiceInstance.OnAudioResume += OnAudioResume;
                }
                return m_audioServiceInstance;
            }
        }

        //-------------------------------------------------------------------
        private void Awake()
        {
            // The SetFloat calls use these cached property IDs, while the DOFloat tweens in
            // TriggerHighlight still address the same properties by name.
            m_keyShaderPositionX = Shader.PropertyToID(k_shaderParamPosX);
            m_keyShaderPositionY = Shader.PropertyToID(k_shaderParamPosY);
            m_keyShaderStartFade = Shader.PropertyToID(k_shaderParamStartFade);
            m_keyShaderFadeSize = Shader.PropertyToID(k_shaderParamFadeSize);

            m_animationIDTriggerPlay = Animator.StringToHash("TriggerPlay");
            
            // When the language service returns a Cyrillic font, every text on the panel switches
            // to it. When it returns null, the prefab fonts stay.
            var fontCyrillic = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

            if (fontCyrillic != null)
            {
                m_textLevelTitle.font = fontCyrillic;
                m_textScoreSingle.font = fontCyrillic;
                m_textScoreWithTarget.font = fontCyrillic;
                m_textScoreTarget.font = fontCyrillic;
                m_textShrunkenHeads.font = fontCyrillic;
                m_textCoins.font = fontCyrillic;
            }

            m_account = GlobalDirector.Service<BankService>().GetAccount("DefaultPlayerBank");
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();
            m_adsService = GlobalDirector.Service<AdsService>();

            // Subscribed here and removed again in OnDestroy.
            GlobalDirector.Service<BackButtonService>().OnBackButtonPressed += OnBackButtonPressed;
            // The double-grind button shows only if an ad is ready when the view wakes. Readiness
            // is not checked again later, and a successful ad hides the button.
            m_doubleGrindButton.SetActive(m_adsService.AreAdsReady());
        }

        private void OnDestroy()
        {
            GlobalDirector.Service<BackButtonService>().OnBackButtonPressed -= OnBackButtonPressed;
            // The pause and resume handlers added when the audio service was first looked up.
            if (m_audioServiceInstance != null)
            {
                m_audioServiceInstance.OnAudioPaused -= OnAudioPaused;
                m_audioServiceInstance.OnAudioResume -= OnAudioResume;
                m_audioServiceInstance = null;
            }
            
            TweenUtils.Stop(m_sequenceFade, false);
            TweenUtils.Stop(m_sequenceScoreTween, false);
        }

        private void OnBackButtonPressed()
        {
            // if we are waiting for the user to complete the ceremony
            // allow them to quit/back out of the level
            if (gameObject.activeSelf)
            {
                // activeSelf reads only this object's own flag, not its parents', so the back
                // button quits whenever this view's GameObject is switched on.
                TriggerLevelQuit();
            }
        }

        //-------------------------------------------------------------------
        // Refresh
        //-------------------------------------------------------------------
        public void Refresh(SuccessUIController controller, List<ISubObjective> objectives, int levelNumber)
        {
            // cache controller
            m_controller = controller;
            
            // Analytics
            var analyticsService = GlobalDirector.Service<AnalyticsService>();
            var localisation = GlobalDirector.Service<LocalisationService>();
            
            // Title
            string LevelText = localisation.GetLocalisedText("Game", "LevelTitle");
            // Fills the "0" placeholder in the localised title with the level number.
            LevelText = LevelText.Inject("0", levelNumber.ToString());
            m_textLevelTitle.text = LevelText;
            
            // process objectives
            m_objectiveScore = null;
            m_objectiveCollect = null;
            m_objectiveTime = null;
            
            // Objectives are taken in list order. The first tracked one is logged under the
            // objectiveOne keys and every later one under objectiveTwo, so a list with three
            // tracked objectives logs objectiveTwo twice.
            bool bFirstObjective = true;
            // capture the level status 
            foreach (ISubObjective subObjective in objectives)
            {
                // we don't know anything about this objective, so skip it
                if (subObjective is SubObjectiveEndLevel)
                {
                    continue;
                }

                // capture the score objective
                if (subObjective is SubObjectiveScore)
                {
                    // If the list holds more than one objective of the same type, the last one is
                    // the one kept in the cached field.
                    m_objectiveScore = subObjective as SubObjectiveScore;
                    // Calculate needed value for this objective
                    int scoreMissing = (!m_objectiveScore.IsCompleted()) ? m_objectiveScore.TargetScore - m_controller.m_score : 0;

                    // scoreMissing is 0 once the objective is complete, otherwise target minus
                    // score. For example, a target of 5000 with 4200 scored logs 800.
                    if (bFirstObjective)
                    {
                        // Log event
                        bFirstObjective = false;
                        analyticsService.LogParameter("objectiveOne", "Score");
                        analyticsService.LogParameter("objectiveOneTarget", scoreMissing);
                    }
                    else
                    {
                        // Log event
                        analyticsService.LogParameter("objectiveTwo", "Score");
                        analyticsService.LogParameter("objectiveTwoTarget", scoreMissing);
                    }
                }
                // capture the collection objective
                else if (subObjective is SubObjectiveCollect)
                {
                    m_objectiveCollect = subObjective as SubObjectiveCollect;
                    // Same shape as the score case. A target of 10 heads with 7 collected logs 3.
                    int headsMissing = (!m_objectiveCollect.IsCompleted()) ? m_objectiveCollect.Target - m_controller.m_shrunkenHeads : 0;

                    if (bFirstObjective)
                    {
                        // Log event
                        bFirstObjective = false;
                        analyticsService.LogParameter("objectiveOne", "Heads");
                        analyticsService.LogParameter("objectiveOneTarget", headsMissing);
                    }
                    else
                    {
                        // Log event
                        analyticsService.LogParameter("objectiveTwo", "Heads");
                        analyticsService.LogParameter("objectiveTwoTarget", headsMissing);
                    }
                }
                // capture the time objective
                else if (subObjective is SubObjectiveTime)
                {
                    m_objectiveTime = subObjective as SubObjectiveTime;
                    // Time is measured the other way round, as the floored overrun past MaxTime.
                    // For example, 125.7 s against a MaxTime of 120 logs 5, and a completed
                    // objective logs 0.
                    int timeMissing = (!m_objectiveTime.IsCompleted()) ? Mathf.FloorToInt(m_controller.m_levelTime - m_objectiveTime.MaxTime) : 0;

                    if (bFirstObjective)
                    {
                        // Log event
                        bFirstObjective = false;
                        analyticsService.LogParameter("objectiveOne", "Time");
                        analyticsService.LogParameter("objectiveOneTarget", timeMissing);
                    }
                    else
                    {
                        // Log event
                        analyticsService.LogParameter("objectiveTwo", "Time");
                        analyticsService.LogParameter("objectiveTwoTarget", timeMissing);
                    }
                }
            }

            // ensure that everything is set to off
            m_objectHighScore.SetActive(false);
            // Every piece of the panel starts hidden. TriggerShowScore and TriggerWolfpups later
            // switch on the ones this level needs.
            m_objectIconWolfpup.SetActive(false);
            m_objectScore.SetActive(false);
            m_objectScoreTarget.SetActive(false);
            m_objectStatsContainer.SetActive(false);
            m_objectScoreIcon.SetActive(false);

            // pass in the objective data
            m_starsUI.Refresh(objectives);
        }
        
        //-------------------------------------------------------------------
        // TriggerHighlight
        //-------------------------------------------------------------------
        public void TriggerHighlight(System.Func<Vector2> getFocusTarget, System.Action callback)
        {
            // disable the success ceremony, move camera and background elements
            m_objectSuccessUI.SetActive(false);
            m_objectBackground.SetActive(false);
            m_objectNavigationButtons.SetActive(false);
            // The vignette object stays active after the highlight. TriggerReveal fades its canvas
            // group instead of turning it off.
            m_objectVignette.SetActive(true);
            
            // setup initial fade to centre of the room slowly
            m_vignetteImage.material.SetFloat(m_keyShaderPositionX, 0.5f);
            m_vignetteImage.material.SetFloat(m_keyShaderPositionY, 0.5f);

            // set shader params to fully end value
            m_vignetteImage.material.SetFloat(m_keyShaderStartFade, k_initialStartFade);
            m_vignetteImage.material.SetFloat(m_keyShaderFadeSize, k_initialFadeSize);
            // Alpha is reset to 1 because TriggerReveal leaves the canvas group faded to 0.
            m_vignetteCanvasGroup.alpha = 1f;
            
            TweenUtils.Stop(m_sequenceFade, false);
            // Timeline: a 2 s hold on the centre; at 2 s the focus point is applied while start
            // fade goes 1.5→0.2 and fade size goes 0.5→0.1 together over 0.7 s; then a 0.65 s
            // wait; then start fade goes 0.2→0 over 0.5 s; and the callback fires at 3.85 s.
            m_sequenceFade = DOTween.Sequence();
            m_sequenceFade.AppendInterval(k_initialFadeDelay);           
            
            // Update shader on screen mid tween
            m_sequenceFade.InsertCallback(k_initialFadeDelay, () =>
            {
                // getFocusTarget is read when the pull starts, not when the highlight is set up,
                // so a target that moves during the 2 s hold is taken at its later position. Its x
                // and y go into the same parameters as the 0.5, 0.5 centre.
                var vector = getFocusTarget();
                m_vignetteImage.material.SetFloat(m_keyShaderPositionX, vector.x);
                m_vignetteImage.material.SetFloat(m_keyShaderPositionY, vector.y);
            });

            // pull in the player shaped vignette area to 0.2 overlapping fade
            var vignetteFadeFirst = m_vignetteImage.material.DOFloat(k_midStartFade, k_shaderParamStartFade, k_firstFadeDuration);
            var vignettePullFirst = m_vignetteImage.material.DOFloat(k_midFadeSize, k_shaderParamFadeSize, k_firstFadeDuration);
            // Inserting both pulls at the 2 s mark runs them in parallel with the focus callback.
            // This stretches the sequence to 2.7 s, so the following AppendInterval starts after
            // they finish.
            m_sequenceFade.Insert(k_initialFadeDelay, vignetteFadeFirst);
            m_sequenceFade.Insert(k_initialFadeDelay, vignettePullFirst);

            // wait for a second
            m_sequenceFade.AppendInterval(k_secondFadeDelay);

            // pull in the vignette so that it fully overlaps the room
            var vignetteFadeSecond = m_vignetteImage.material.DOFloat( 0f, k_shaderParamStartFade, k_secondFadeDuration);       
            // Only start fade moves in this step; fade size stays at its 0.1 mid value.
            m_sequenceFade.Append(vignetteFadeSecond);
            
            // callback now that highlight compleate                
            m_sequenceFade.AppendCallback(() =>
            {
                // Runs once the second pull ends, handing control back to the caller for the next
                // stage.
                callback();
            });

            // finally, play the sequence
            m_sequenceFade.Play();
        }

        //-------------------------------------------------------------------
        // TriggerReveal
        //-------------------------------------------------------------------
        public void TriggerReveal()
        {
            m_objectSuccessUI.SetActive(true);
            m_objectBackground.SetActive(true);

            // Stops the highlight sequence if it is still running, then builds the fade-out on the
            // same field.
            TweenUtils.Stop(m_sequenceFade, false);
            m_sequenceFade = DOTween.Sequence();
            m_sequenceFade.AppendInterval(k_fadeRevealDelay);
            
            // After a 0.15 s pause, the vignette's canvas group fades from its current alpha to 0
            // over 0.2 s.
            var vignetteFade = m_vignetteCanvasGroup.DOFade(0f, k_fadeRevealDuration);
            m_sequenceFade.Append(vignetteFade);
            m_sequenceFade.Play();
        }

        //-------------------------------------------------------------------
        // TriggerMainCeremony
        //-------------------------------------------------------------------
        public void TriggerMainCeremony()
        {
            // reveal the UI
            m_animator.SetTrigger(m_animationIDTriggerPlay);
            
            // trigger mariachi animations
            m_skeletonMariachi.AnimationState.SetAnimation(0, k_animationWinCelebration, false);
            // Queued on track 0 behind the one-shot celebration, so Idle_01 starts looping once
            // the celebration finishes.
            m_skeletonMariachi.AnimationState.AddAnimation(0, "Idle_01", true, 0f);

            // The music changes only when the global director is ready. The animations above play
            // either way.
            if (GlobalDirector.IsGlobalDirectorReady())
            {
                // stop Level BGM
                m_audioService.StopChannel((int)AudioChannels.Music);

                // play win music
                m_audioService.Play2DSound("WinCeremonyMusic");                              
            }
        }
        
        public void TriggerPanelLand()
        {
            m_audioService.Play2DSound("CeremonyPanelLand");
        }

        public void TriggerStarsLand()
        {
            m_audioService.Play2DSound("CeremonyStarsLand");
        }

        /// <summary>
        /// The badge sound plays only if TriggerShowScore has already shown the badge, which it
        /// does for a high score.
        /// </summary>
        public void TriggerHighScoreBadgeLand()
        {
            if (m_objectHighScore.activeSelf)
            {
                m_audioService.Play2DSound("CeremonyHighScoreBadgeLand");                
            }
        }        

        public void TriggerScoreIconLand()
        {
            m_audioService.Play2DSound("CeremonyScoreIconLand");
        }        

        public void TriggerTimeLand()
        {
            m_audioService.Play2DSound("CeremonyTimeLand");
        }
        
        public void TriggerHeadsIconLand()
        { 
            // Silent unless TriggerShowScore has shown the heads stat, which happens only when a
            // collect objective exists.
            if (m_objectStatShrunkenHeads.activeSelf)
            {
                m_audioService.Play2DSound("CeremonyHeadsIconLand");                
            }
        }
        
        public void TriggerWolfpupIconLand()
        { 
            // Silent unless TriggerWolfpups has already switched the icon on.
            if (m_objectIconWolfpup.activeSelf)
            {
                m_audioService.Play2DSound("CeremonyWolfpupIconLand");                
            }
        }

        public void TriggerShowScore()
        {
            // Prevents a second tally loop from stacking if TriggerShowScore runs again before the
            // count finishes.
            if (m_scoreLoopingAudio == null)
            {
                m_scoreLoopingAudio = m_audioService.Play2DSound("CeremonyScoreTally");
            }       

            // activate the correct score holder
            bool bWithTarget = (m_objectiveScore != null);
            m_objectScore.SetActive(!bWithTarget);
            m_objectScoreTarget.SetActive(bWithTarget);
            
            // activate icons and the stats container
            m_objectScoreIcon.SetActive(true);
            m_objectHighScore.SetActive(m_controller.m_highscore);

            // activate stats
            m_objectStatsContainer.SetActive(true);
            m_objectStatShrunkenHeads.SetActive(m_objectiveCollect != null);
            
            TextMeshProUGUI scoreAchievedText = null;           
            if (bWithTarget)
            {
                // set the score target
                m_textScoreTarget.text = m_objectiveScore.TargetScore.ToString("N0");
                scoreAchievedText = m_textScoreWithTarget;
            }
            else
            {
                scoreAchievedText = m_textScoreSingle;
            }

            // Starts the count from zero.
            scoreAchievedText.text = "0";

            TweenUtils.Stop(m_sequenceScoreTween, false);
            m_sequenceScoreTween = DOTween.Sequence();
            int currentAmount = 0;
            
            // create tween
            var scoreUpdatedTween = DOTween.To(() => currentAmount, value => currentAmount = value, m_controller.m_score, k_durationScoreTween);
            scoreUpdatedTween.OnUpdate(() =>
            {
                scoreAchievedText.text = currentAmount.ToString("N0");
            });
            
            scoreUpdatedTween.OnComplete(() =>
            {
                // Completion stops the tally loop only if one is still held, and only then plays
                // the high-score sting when the level set a high score.
                if (m_scoreLoopingAudio != null)
                {
                    m_scoreLoopingAudio.Stop();
                    m_scoreLoopingAudio = null;

                    if (m_controller.m_highscore)
                    {
                        m_audioService.Play2DSound("HighScoreReached");
                    }
                }
            });
            
            // Collected grind
            m_textCoins.text = m_controller.m_grindcollected.ToString();
            
            // Optional shown if any collected
            if(m_controller.m_shrunkenHeads > 0)
            {                
                // Optional Shrunken Heads
                if (m_objectiveCollect != null)
                {
                    // Shown as collected over target, for example 7/10. If heads were collected
                    // but there is no collect objective, the text is left as it was.
                    m_textShrunkenHeads.text = $"{m_controller.m_shrunkenHeads}/{m_objectiveCollect.Target}";
                }
            }
            else
            {
                // With no heads collected, the whole heads holder is hidden.
                m_objectHeadsHolder.SetActive(false);
            }
        }

        public void TriggerAnimateStars()
        {
            // Hands the next step to m_starsUI.Trigger as its callback: the wolfpup display in
            // levels with a wolfpup, otherwise the confetti and buttons.
            if (m_controller.m_wolfpupInLevel)
            {
                // animate stars, show wolfpup, animate box
                m_starsUI.Trigger(TriggerWolfpups);
            }
            else
            {
                // animate stars, show buttons
                m_starsUI.Trigger(TriggerAnimateButtons);
            }
        }

        public void TriggerWolfpups()
        {
            // turn on key
            m_objectIconWolfpup.SetActive(true);

            // set state of wolfpup having been collected, turn off other
            foreach (GameObject go in m_objectsWolfpupCollected)
            {
                // Each collected visual matches the wolfpup flag and each uncollected one its
                // opposite, so only one of the two sets is on.
                go.SetActive(m_controller.m_wolfpupCollected);
            }

            foreach (GameObject go in m_objectsWolfpupUncollected)
            {
                go.SetActive(!m_controller.m_wolfpupCollected);
            }

            m_animatorWolfpup.SetTrigger(m_animationIDTriggerPlay);
        }
        
        public void TriggerAnimateButtons()
        {
            // play the confetti
            foreach (var confettiSystem in m_particlesConfetti)
            {
                confettiSystem.Play();
            }
            
            m_audioService.Play2DSound("CeremonyConfetti");
            
            // finally enter the buttons
            m_objectNavigationButtons.SetActive(true);
            // Brings back the navigation buttons that TriggerHighlight hid.
            m_animatorButtons.SetTrigger(m_animationIDTriggerPlay);
        }

        public void TriggerLevelRetry()
        {
            // Retry and quit go to the controller cached by Refresh, so both need Refresh to have
            // run.
            m_controller.TriggerLevelRetry();
        }

        public void TriggerLevelQuit()
        {
            m_controller.TriggerLevelQuit();
        }

        /// <summary>
        /// Raised by the audio service. Only the tally loop is muted, and only while it is held.
        /// </summary>
        private void OnAudioPaused()
        {
            if(m_scoreLoopingAudio != null)
            {
                m_scoreLoopingAudio.Mute();
            }
        }

        private void OnAudioResume()
        {
            if(m_scoreLoopingAudio != null)
            {
                m_scoreLoopingAudio.Unmute();
            }
        }

        public void OnAdsButtonPressed()
        {
            m_audioService.Play2DSound("ButtonSelect_Positive");
            m_analyticsService.LogParameter("rvOrigin", "gameOver");
            m_analyticsService.LogParameter("rvType", "rvDoubleCoins");
            // OnAdClosed receives whether the rewarded ad succeeded.
            m_adsService.ShowRewardedAd(AdsService.AdType.DoubleGrind, OnAdClosed);
        }

        private void OnAdClosed(bool success)
        {
            if (success)
            {
                // On success the button is hidden so it cannot be pressed again. The collected
                // grind is deposited a second time, and the coin text scrolls from the single to
                // the double amount, for example 40 → 80.
                m_doubleGrindButton.SetActive(false);
                m_account.Deposit("Grind", m_controller.m_grindcollected);
                TweenToAmount(m_controller.m_grindcollected*2);

                // Analytics
                int grindDouble = m_controller.m_grindcollected * 2;
                // Logged as a GRIND soft-currency item carrying the doubled amount, with an empty
                // product dictionary.
                var virtualCurrencies = new List<object>();
                virtualCurrencies.Add(AnalyticsUtils.CreateVirtualCurrencyItem("softcurrency", "GRIND", grindDouble));
                var context = new Dictionary<string, object>()
                {
                    {"virtualCurrencies",virtualCurrencies}
                };
                var product = new Dictionary<string, object>();
                m_analyticsService.LogTransaction("rvDoubleCoins", context, product, null, "TRADE");
            }
        }

        private void TweenToAmount(int amount)
        {
            // Starting a new scroll stops any earlier one first.
            TweenUtils.Stop(m_numericScrollTween, false);
            
            int currentAmount = m_controller.m_grindcollected;
            // Counts from the collected amount to the given amount over 0.2 s. OnComplete then
            // writes the exact final value.
            m_numericScrollTween = DOTween.To(() => currentAmount, value => currentAmount = value, amount, k_numericTweenTime);
            m_numericScrollTween.OnUpdate(() =>
            {
                m_textCoins.text = currentAmount.ToString();
            });

            m_numericScrollTween.OnComplete(() =>
            {
                m_textCoins.text = amount.ToString();
            });
        }
    }
}
