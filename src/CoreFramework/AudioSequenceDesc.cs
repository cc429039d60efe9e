using System.Collections.Generic;

namespace CoreFramework
{
	/// <summary>
	/// Describes a run of sounds played one after another: each step waits its delay in seconds
	/// after the previous step, then plays its sound id.
	/// </summary>
	public sealed class AudioSequenceDesc
	{
		#region Types
		public struct Step
		{
			public Step(string soundId, float delay)
			{
				m_soundId = soundId;
				m_delay = delay;
			}

			public string m_soundId;
			public float m_delay;
		}
		#endregion

		#region Constructor
		public AudioSequenceDesc()
		{
			m_steps = new List<Step>();
		}
		#endregion

		#region Properties
		public List<Step> m_steps { get; private set; }
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns the descriptor so steps can be chained.
		/// </summary>
		public AudioSequenceDesc AddStep(string soundId, float delay = 0f)
		{
			m_steps.Add(new Step(soundId, delay));
			return this;
		}
		#endregion
	}
}
