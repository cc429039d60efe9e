/*
 * Holds one tutorial's command list, read from JSON metadata by Deserialize, which requires a
 * Commands key. Serialize only logs an error and returns null. TutorialDataLoader points its
 * loader at the tutorials folder and registry.
 */
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using UnityEngine;

namespace Goth
{
	public class TutorialData : IMetaDataSerializable
	{
		public string m_id { get; set; }

		public List<Command> m_commands { get; private set; }
		
		private const string k_keyCommands = "Commands";

		public object Serialize()
		{
			Debug.LogError("TutorialData should not be serialised");
			return null;
		}

		public void Deserialize(object data)
		{
			Dictionary<string, object> dataDict = data.AsDictionary();
			
			m_commands = dataDict.GetValueOrAssert(k_keyCommands).AsListOfSerializables<Command>();
		}
	}

	public sealed class TutorialDataLoader : MetadataLoader<TutorialData>
	{
		private const string k_jsonMetadataFolderPath = "MetaData/Tutorials/";
		/// <summary>
		/// The new modifier hides the base constant; the value passed to LoadRegistry is this one.
		/// </summary>
		private new const string k_registryPath = "MetaData/Registries/TutorialsRegistry";

		protected override void Init()
		{
			m_basePath = k_jsonMetadataFolderPath;
			m_loaderBehaviour = LoaderBehaviour.LoadIndividuallyWhenNeeded;
			LoadRegistry(k_registryPath);
		}
	}
}
