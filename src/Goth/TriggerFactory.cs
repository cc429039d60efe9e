/*
 * Turns an imported trigger marker into a working trigger by adding the behaviour its import data
 * type calls for: a camera focus volume, a light mood volume, a switch prefab or a plain
 * TriggerVolume. After any branch the Collider2D found from the marker object is set as a trigger,
 * and the marker GameObject itself is returned.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
	public sealed class TriggerFactory : Factory
	{
		public const string k_prefabPathSwitch = "Prefabs/Assistants/Switch";

		public GameObject CreateTriggerVolume(LocalDirector localDirector, LevelController levelController, TriggerVolumeImportData triggerData)
		{
			if (triggerData is CameraFocusVolumeImportData)
			{
				CameraFocusVolume cameraFocusVolume = triggerData.gameObject.AddComponent<CameraFocusVolume>();
				CameraFocusVolumeImportData cameraFocusVolumeImportData = triggerData as CameraFocusVolumeImportData;
				// The camera focuses on the transform GetFirst returns from the on-enter list, so
				// that list must hold the focus target.
				cameraFocusVolume.Initialise(levelController.GetCamera(), cameraFocusVolumeImportData.m_onEnter.GetFirst().transform, cameraFocusVolumeImportData.m_weight);
			}
			else if (triggerData is LightMoodVolumeImportData)
			{
				LightMoodVolume lightMoodVolume = triggerData.gameObject.AddComponent<LightMoodVolume>();
				// The volume is moved to the light mood layer and linked to the LightMoodComponent
				// found from the level camera's object.
				triggerData.gameObject.layer = GothIdentifiers.k_layerLightMoodVolume;
				LightMoodVolumeImportData lightMoodVolumeImportData = triggerData as LightMoodVolumeImportData;
				LightMoodComponent component = levelController.GetCamera().gameObject.FindComponent<LightMoodComponent>();
				lightMoodVolume.Initialise(component, lightMoodVolumeImportData);
			}
			else
			{
				TriggerVolume triggerVolume = null;
				if (triggerData is SwitchImportData)
				{
					// The switch prefab is instantiated as a child of the marker, and the marker's
					// own Collider2D, if any, is destroyed.
					GameObject obj = ResourceUtils.LoadAndInstantiateGameObject("Prefabs/Assistants/Switch", triggerData.transform);
					Collider2D existingCollider = triggerData.gameObject.GetComponent<Collider2D>();
					if (existingCollider != null)
					{
						Object.Destroy(existingCollider);
					}
					SwitchVolume switchVolume = obj.FindComponent<SwitchVolume>();
					triggerVolume = switchVolume;
					SwitchImportData switchImportData = triggerData as SwitchImportData;
					// The prefab's SwitchVolume gets the one-off flag and timer here and is then
					// initialised below like a plain volume.
					switchVolume.Initialise(switchImportData.m_oneOff, switchImportData.m_timer);
				}
				else
				{
					triggerVolume = triggerData.gameObject.AddComponent<TriggerVolume>();
				}
				// Switch and plain volumes both receive the on-screen, on-enter and on-jump object
				// lists.
				triggerVolume.Initialise(triggerData.m_onScreen, triggerData.m_onEnter, triggerData.m_onJump);
			}
			// Every branch ends here, so each volume gets trigger callbacks instead of physical
			// collisions.
			triggerData.gameObject.FindComponent<Collider2D>().isTrigger = true;
			return triggerData.gameObject;
		}
	}
}
