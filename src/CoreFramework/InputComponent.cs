/*
 * Base for pointer components; its serialized consume flag, read through DoesConsume, lets
 * InputService stop passing a pointer to objects behind this one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CoreFramework
{
	public abstract class InputComponent : MonoBehaviour
	{
		[SerializeField]
		private bool m_consumeInput = true;

		public bool DoesConsume()
		{
			return m_consumeInput;
		}

		protected void CheckInputCaptureCapabilities()
		{
			Raycastable raycastable = GetComponent<Raycastable>();
			Image uiImage = GetComponent<Image>();
			Collider collider = GetComponent<Collider>();

			// Warns only when none of these three raycast targets is on the same GameObject.
			if(raycastable == null && uiImage == null && collider == null)
			{
				Debug.LogWarning("This input component does not appear to be capable of receiving raycasts", gameObject);
			}
		}
	}
}
