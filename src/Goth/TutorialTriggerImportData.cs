/*
 * Stores the tutorial ID a tutorial trigger volume fires on entry.
 */
using UnityEngine;

namespace Goth
{
	public class TutorialTriggerImportData : MonoBehaviour
	{
		public string m_tutorialID = string.Empty;
	}
}
