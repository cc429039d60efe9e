/*
 * Defines string ids for tutorials and encounters, and maps the integer indexes used in tutorial
 * command data to the six hotel tutorial ids.
 */
using System.Collections.Generic;

namespace Goth
{
	public static class TutorialIdentifiers
	{
		public const string k_tutorialHotel1 = "TutorialHotel1";
		public const string k_tutorialHotel2 = "TutorialHotel2";
		public const string k_tutorialHotel3 = "TutorialHotel3";
		public const string k_tutorialHotel4 = "TutorialHotel4";
		public const string k_tutorialHotel5 = "TutorialHotel5";
		public const string k_tutorialHotel6 = "TutorialHotel6";
		public const string k_tutorialZoneLocked = "TutorialZoneLocked";
		public const string k_encounterHotelUnlockLevelCompleted = "HotelUnlockLevelCompleted";

		private static readonly Dictionary<int, string> k_tutorialIdentifiers = new Dictionary<int, string>()
		{
			{1, k_tutorialHotel1},
			{2, k_tutorialHotel2},
			{3, k_tutorialHotel3},
			{4, k_tutorialHotel4},
			{5, k_tutorialHotel5},
			{6, k_tutorialHotel6},
		};

		/// <summary>
		/// Returns null for any index outside 1 to 6; for example, 4 gives TutorialHotel4 while 0
		/// or 7 give null. TutorialZoneLocked and HotelUnlockLevelCompleted have no index, so they
		/// cannot be reached this way.
		/// </summary>
		public static string GetTutorialID(int tutorialIndex)
		{
			string tutorialID = null;
			if (k_tutorialIdentifiers.ContainsKey(tutorialIndex))
			{
				tutorialID = k_tutorialIdentifiers[tutorialIndex];
			}
			
			return tutorialID;
		}
	}
}
