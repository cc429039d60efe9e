using System;
using CoreFramework;
using UnityEngine;

namespace Goth
{
	/// <summary>
	/// An on/off switch for the settings, rate-us and privacy dialogs. A tap flips it; the owner
	/// hears every change of state through OnToggled, except the changes it makes itself with
	/// SetStateNoCallback.
	/// </summary>
	public sealed class ToggleButtonUIView : MonoBehaviour
	{
		public event Action<bool> OnToggled;

		[SerializeField]
		private GameObject			m_objectStateOn			= null;
		[SerializeField]
		private GameObject			m_objectStateOff		= null;
		[SerializeField]
		private bool				m_toggleState			= false;

		private void Awake()
		{
			// Shows the serialised starting state until an owner sets one.
			RefreshVisuals();
		}

		public bool GetToggleState()
		{
			return m_toggleState;
		}

		/// <summary>
		/// Sets the state and raises OnToggled, but only when the state actually changes; setting
		/// the current state again raises nothing.
		/// </summary>
		public void SetState(bool state)
		{
			if (m_toggleState == state)
			{
				return;
			}

			m_toggleState = state;
			RefreshVisuals();

			OnToggled.SafeInvoke(m_toggleState);
		}

		/// <summary>
		/// Sets the state and its visuals without raising OnToggled, for owners that keep two
		/// toggles in step or restore a saved value.
		/// </summary>
		public void SetStateNoCallback(bool state)
		{
			m_toggleState = state;
			RefreshVisuals();
		}

		/// <summary>
		/// The button's click: flips the state and reports it.
		/// </summary>
		public void TriggerToggle()
		{
			SetState(!m_toggleState);
		}

		private void RefreshVisuals()
		{
			m_objectStateOn.SetActive(m_toggleState);
			m_objectStateOff.SetActive(!m_toggleState);
		}
	}
}
