/*
 * Bundles a file name, data and encrypt flag so a write can be queued and later run on any thread
 * through JsonFileUtils.SaveDataToJsonFile.
 */
using CoreFramework.Json;
using Debug = UnityEngine.Debug;

namespace CoreFramework
{
	public sealed class SaveJob
	{
		public object	m_data;
		public bool		m_encrypt;
		public string	m_fileName = string.Empty;

		public SaveJob(string filename, object data, bool encrypt = false)
		{
			m_fileName = filename;
			m_data = data;
			m_encrypt = encrypt;
		}

		public void ExecuteSave()
		{
			JsonFileUtils.SaveDataToJsonFile(m_fileName, m_data, m_encrypt);
		}
	}
}
