/*
 * Treats a time limit as met while the level clock is below the maximum in seconds, so the
 * objective starts complete and stops being complete once time runs out. The clock comes from the
 * LevelTimeService of the local director passed to Initialise, unlike the bank account used by the
 * score and collect objectives, which is fetched from the global director.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class SubObjectiveTime : ISubObjective
    {
        #region Variables
        // Time Settings
        private int m_maxTime = 0;
        
        // Cached
        private LevelTimeService m_timeService;
        private LocalisationService m_localisationService;
        #endregion

        #region Properties
        public string m_type { get; set; }

        public int MaxTime
        {
            get
            {
                return m_maxTime;
            }
        }
        #endregion

        #region Functions

        public void Initialise(LocalDirector localDirector)
        {
            m_type = "Time";
            m_timeService = localDirector.GetService<LevelTimeService>();
            m_localisationService = GlobalDirector.Service<LocalisationService>();
        }

        public bool IsCompleted()
        {
            return GetPercentageProgress() >= 1f;
        }

        public float GetPercentageProgress()
        {
            // The result is all or nothing and the comparison is strict: with a maximum of 90, a
            // clock of 89.9 gives 1 and 90.0 gives 0.
            return m_maxTime > m_timeService.GetCurrentTime() ? 1f : 0f;
        }

        public string GetProgress()
        {
            return TimeUtils.GetFormattedTime(m_timeService.GetCurrentTime());
        }

        public string GetTargetString()
        {
            // The target is formatted with unit letters at size 25 inside rich-text size tags,
            // while GetProgress uses the plain format.
            var actualText = m_localisationService.GetLocalisedText("Game", "SubObjectiveTime").Inject("0", TimeUtils.GetFormattedTime(m_maxTime, 25));
            return actualText;
        }
        #endregion

        #region Overloads
        public void Initialise(LocalDirector localDirector, int maxTime)
        {
            m_maxTime = maxTime;
            Initialise(localDirector);
        }
        #endregion

        #region GetSet
        public int GetTarget() { return m_maxTime; }
        #endregion
    }
}
