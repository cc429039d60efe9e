/*
 * Caches the localised shorthand labels for hours, minutes and seconds from the "Game" table once
 * the base localisation service has finished initialising. Static properties then expose them, and
 * they read null until OnCompleteInitialisation has run.
 */
using CoreFramework;

namespace Goth
{
    public sealed class GothLocalisationService : LocalisationService
    {
        #region Private variables

        static string m_shorthandHours;
        static string m_shorthandMinutes;
        static string m_shorthandSeconds;

        #endregion Private variables

        #region Public properties

        public static string ShorthandHours { get { return m_shorthandHours; } }

        public static string ShorthandMinutes { get { return m_shorthandMinutes; } }

        public static string ShorthandSeconds { get { return m_shorthandSeconds; } }

        #endregion Public properties

        #region Public functions

        public override void OnCompleteInitialisation()
        {
            // The base initialisation runs before the three lookups, and the lookups depend on it
            // having completed.
            base.OnCompleteInitialisation();

            m_shorthandHours = GetLocalisedText("Game", "ShorthandHours");
            m_shorthandMinutes = GetLocalisedText("Game", "ShorthandMinutes");
            m_shorthandSeconds = GetLocalisedText("Game", "ShorthandSeconds");
        }

        #endregion Public functions
    }
}
