using System.Collections.Generic;

namespace CoreFramework
{
	/// <summary>
	/// Manages the clearing of data.
	/// 
	/// Any classes can register for the data to be cleared
	/// by requesting a clear through this service.
	/// 
	/// This does not itself clear data, but alerts all registered classes
	/// that they need to clear their own data.
	/// </summary>
	public class ClearDataService : Service
	{
		/// <summary>
		/// Keyed by type name, so only one instance of each type can register; a second Add of the
		/// same type throws.
		/// </summary>
		private Dictionary<string, IClearable> m_clearables = new Dictionary<string, IClearable>();

		private bool m_clearRequested = false;

		public override void ServiceUpdate()
		{
			if(m_clearRequested)
			{
				m_clearRequested = false;
				// The flag is cleared before clearing, so a request made during ClearData runs on
				// the next update.
				ClearData();
			}
		}

		/// <summary>
		/// RegisterClearable - Each class that wants any form of data cleared, register with this service!
		/// </summary>
		/// <param name="clearable"></param>
		public void RegisterClearable(IClearable clearable)
		{
			string key = clearable.GetType().ToString();
			m_clearables.Add(key, clearable);
		}

		/// <summary>
		/// Empties all data which is registered with this service.
		/// </summary>
		public void ClearData()
		{
			foreach(var clearableObject in m_clearables)
			{
				IClearable cleared = clearableObject.Value;
				cleared.ClearData();
			}
		}

		/// <summary>
		/// Requests a clear. Will process this next update.
		/// </summary>
		public void RequestClearData()
		{
			m_clearRequested = true;
		}
	}
}
