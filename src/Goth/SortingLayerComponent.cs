/*
 * Puts a set of renderers on one sorting layer and can give them sorting orders that step up or
 * down from a start value. Start fills the list from the object's own and child renderers when
 * none are set, then applies the layer. The setters only store values, so ApplyLayer must be
 * called again for them to take effect.
 */
using System.Collections.Generic;
using UnityEngine;
using CoreFramework.Json;

namespace Goth
{
	public sealed class SortingLayerComponent : MonoBehaviour
	{
		[SerializeField] int m_startOrder;
		[SerializeField] bool m_reverseOrder;
		[SerializeField] SortingLayerName m_sortingLayerName = SortingLayerName.Default;
		[SerializeField] List<Renderer> m_renderers = new List<Renderer>();
		[SerializeField] bool m_orderRenderers = true;

		void Start()
		{
			if(m_renderers.Count == 0)
			{
				m_renderers.AddRange(gameObject.GetComponentsInChildren<Renderer>());
			}

			ApplyLayer();
		}

		public void SetLayerName(SortingLayerName layerName)
		{
			m_sortingLayerName = layerName;
		}

		public void SetLayerName(string layerName)
		{
			var sortingLayerName = JsonWrapper.AsEnum<SortingLayerName>(layerName);
			SetLayerName(sortingLayerName);
		}

		public void ApplyLayer()
		{
			// The enum name is used as the sorting layer name, so each enum value must match a
			// layer name in the project.
			string layerName = m_sortingLayerName.ToString();
			int order = m_startOrder;

			foreach(var renderer in m_renderers)
			{
				renderer.sortingLayerName = layerName;

				if(m_orderRenderers)
				{
					renderer.sortingOrder = order;
					// For example, a start of 5 with three renderers gives 5, 6, 7, or 5, 4, 3
					// when reversed. The list order decides which renderer is drawn on top.
					order = m_reverseOrder ? order - 1 : order + 1;
				}
			}
		}

		public void SetOrderRenderers(bool state)
		{
			m_orderRenderers = state;
		}
	}
}
