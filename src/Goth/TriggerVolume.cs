/*
 * Fires ITriggerable components found on linked objects in three cases: when the volume becomes
 * visible, when a Player-tagged collider enters, and when that collider, while still inside, drops
 * below the height at which it entered. Initialise resolves the linked GameObjects into lists
 * without duplicates. Subclasses can block firing through CanTrigger and react after each fired
 * batch through OnTriggered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
	public class TriggerVolume : MonoBehaviour
	{
		private List<ITriggerable> m_triggerablesCamera = new List<ITriggerable>();

		private List<ITriggerable> m_triggerablesEnter = new List<ITriggerable>();

		private List<ITriggerable> m_triggerablesJump = new List<ITriggerable>();

		/// <summary>
		/// Player height on entry; the jump list fires once the player is lower than this while
		/// still inside.
		/// </summary>
		private float m_positionEnterY;

		/// <summary>
		/// Latch so the jump list fires once per stay; it is cleared when the player leaves.
		/// </summary>
		private bool m_wasJumping;

		public void Initialise(List<GameObject> onCameraObjects, List<GameObject> onEnterObjects, List<GameObject> onJumpObjects)
		{
			m_triggerablesCamera = GetTriggerables(onCameraObjects);
			m_triggerablesEnter = GetTriggerables(onEnterObjects);
			m_triggerablesJump = GetTriggerables(onJumpObjects);
			// OnBecameVisible needs a renderer, so one is added only when camera triggerables
			// exist, with probes and shadows switched off.
			if (m_triggerablesCamera.Count > 0)
			{
				MeshRenderer meshRenderer = base.gameObject.AddComponent<MeshRenderer>();
				meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
				meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
				meshRenderer.receiveShadows = false;
				meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}
		}

		protected virtual bool CanTrigger()
		{
			return true;
		}

		protected virtual void OnTriggered()
		{
		}

		protected void TriggerOnCamera()
		{
			TriggerObjects(ref m_triggerablesCamera);
		}

		protected void TriggerOnEnter()
		{
			TriggerObjects(ref m_triggerablesEnter);
		}

		protected void TriggerOnJump()
		{
			TriggerObjects(ref m_triggerablesJump);
		}

		private List<ITriggerable> GetTriggerables(List<GameObject> objects)
		{
			List<ITriggerable> list = new List<ITriggerable>();
			foreach (GameObject target in objects)
			{
				List<ITriggerable> found = new List<ITriggerable>(target.GetComponents<ITriggerable>());
				// GetComponentsInChildren also returns the target's own components, so those
				// appear twice; the Contains check below drops them and any shared across targets.
				found.AddRange(target.GetComponentsInChildren<ITriggerable>());
				if (found != null && found.Count > 0)
				{
					for (int i = 0; i < found.Count; i++)
					{
						if (!list.Contains(found[i]))
						{
							list.Add(found[i]);
						}
					}
				}
				else
				{
					// A target without triggerables is logged and skipped; the remaining targets
					// still resolve.
					Debug.LogErrorFormat(target, "Failed to find any triggerables on object: {0}", target);
				}
			}
			return list;
		}

		private void TriggerObjects(ref List<ITriggerable> triggerables)
		{
			// Nothing fires when CanTrigger is false or the list is empty; otherwise the
			// OnTriggered hook runs once after the whole batch.
			if (CanTrigger() && triggerables.Count > 0)
			{
				foreach (ITriggerable triggerable in triggerables)
				{
					triggerable.OnTriggered();
				}
				OnTriggered();
			}
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (other.CompareTag("Player"))
			{
				// The entry height is stored before the enter list fires, giving the jump check
				// its reference.
				m_positionEnterY = other.transform.position.y;
				TriggerOnEnter();
			}
		}

		private void OnBecameVisible()
		{
			TriggerOnCamera();
		}

		private void OnTriggerStay2D(Collider2D other)
		{
			// Entering at y = 3 and later being at y = 2.5 fires the jump list once; it cannot
			// fire again until the player exits and re-enters.
			if (other.CompareTag("Player") && !m_wasJumping && other.transform.position.y < m_positionEnterY)
			{
				m_wasJumping = true;
				TriggerOnJump();
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (other.CompareTag("Player"))
			{
				m_wasJumping = false;
			}
		}
	}
}
