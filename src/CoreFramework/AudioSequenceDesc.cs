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
	}
}
