using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// RangeComponent - Randomly selects a value between a range, returns it each time GetValue() is
	/// called. GetNewValue() returns a fresh random value without changing the stored one.
	/// </summary>
	public sealed class RangeComponent : MonoBehaviour
	{
		[SerializeField]
		private RangeFloat m_range = new RangeFloat(0, 1);

		private float m_value = 0;
		private bool m_generated = false;

		public float GetValue()
		{
			// The first call picks a value once; later calls return that same value until the
			// component is recreated.
			if (!m_generated)
			{
				m_value = GetNewValue();
				m_generated = true;
			}

			return m_value;
		}

		public float GetNewValue()
		{
			return m_range.GetRandomValueInBounds();
		}
	}
}
