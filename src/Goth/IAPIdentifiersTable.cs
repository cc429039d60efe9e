/*
 * Builds a lookup from server ID to IAP pack name out of a two-column CSV whose first cell is the
 * pack name and second the server ID. GetPackName returns null and logs an error for an unknown
 * ID.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
	public sealed class IAPIdentifiersTable : CSVData
	{
		private const int k_indexIAPName = 0;

		private const int k_indexServerID = 1;

		/// <summary>
		/// Keyed by server ID; it is created in BeginParse, so it exists only once parsing has
		/// begun.
		/// </summary>
		private Dictionary<string, string> m_data;

		public IAPIdentifiersTable(TextAsset csvFile)
			: base(csvFile)
		{
		}

		public string GetPackName(string serverID)
		{
			string result = null;
			if (!m_data.ContainsKey(serverID))
			{
				Debug.LogErrorFormat("Failed to find IAP pack for server ID: '{0}", serverID);
			}
			else
			{
				result = m_data[serverID];
			}
			return result;
		}

		protected override void BeginParse(int numRows)
		{
			m_data = new Dictionary<string, string>();
		}

		protected override void ParseRow(int rowIndex, string[] data)
		{
			// A row that does not have exactly two cells, or that repeats a server ID, is logged
			// and skipped, so the first row for an ID wins.
			if (data.Length != 2)
			{
				Debug.LogError("Invalid IAP identifier data length to parse");
			}
			else if (m_data.ContainsKey(data[k_indexServerID]))
			{
				Debug.LogErrorFormat("IAP identifiers already contains a pack ID for server ID: {0}", data[k_indexServerID]);
			}
			else
			{
				m_data.Add(data[k_indexServerID], data[k_indexIAPName]);
			}
		}
	}
}
