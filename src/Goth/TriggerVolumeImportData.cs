/*
 * Carries a trigger's imported links as name and GameObject lists for on-screen, on-enter and
 * on-jump; TriggerFactory passes on only the GameObject lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
	public class TriggerVolumeImportData : MonoBehaviour
	{
		public List<string> m_onScreenNames = new List<string>();

		public List<GameObject> m_onScreen = new List<GameObject>();

		public List<string> m_onEnterNames = new List<string>();

		public List<GameObject> m_onEnter = new List<GameObject>();

		public List<string> m_onJumpNames = new List<string>();

		public List<GameObject> m_onJump = new List<GameObject>();
	}
}
