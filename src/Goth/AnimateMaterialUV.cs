/*
 * Scrolls the main texture offset of this object's renderer at a constant rate on U and V. Start
 * reads the current offset, and Update adds speed times frame time. When limiting is on, a value
 * that leaves its range jumps to the other bound.
 */
using UnityEngine;
using CoreFramework;

namespace Goth
{
	public class AnimateMaterialUV : MonoBehaviour
	{
		[SerializeField] float m_scrollSpeedU;
		[SerializeField] float m_scrollSpeedV;
		[Header("Limits for U")]
		[SerializeField] RangeFloat m_limitsU = new RangeFloat(0f, 1f);
		[Header("Limits for V")]
		[SerializeField] RangeFloat m_limitsV = new RangeFloat(0f, 1f);

		/// <summary>
		/// When true, the change is made on the shared material and shows on every renderer that
		/// uses it. When false, Unity's renderer.material gives this renderer its own copy.
		/// </summary>
		[SerializeField] bool m_sharedMaterial;
		[SerializeField] bool m_limitUV;

		const string k_mainTexture = "_MainTex";

		Material m_material;

		/// <summary>
		/// The offset is kept here rather than read back from the material, so it keeps building
		/// across frames.
		/// </summary>
		float m_offsetU;
		float m_offsetV;
	
		public void Start()
		{
			var renderer = GetComponent<Renderer>();

			m_material = m_sharedMaterial ? renderer.sharedMaterial : renderer.material;

			var offset = m_material.GetTextureOffset(k_mainTexture);

			m_offsetU = offset.x;
			m_offsetV = offset.y;
		}

		public void Update()
		{
			m_offsetU += Time.deltaTime * m_scrollSpeedU;
			m_offsetV += Time.deltaTime * m_scrollSpeedV;

			var offset = m_material.GetTextureOffset(k_mainTexture);
			
			if(m_limitUV)
			{
				// The overshoot is dropped: with limits 0 to 1, an offset of 1.02 becomes 0, not
				// 0.02. A negative speed going below 0 jumps to 1.
				if(m_offsetU > m_limitsU.Upper)
				{
					m_offsetU = m_limitsU.Lower;
				}
				else if(m_offsetU < m_limitsU.Lower)
				{
					m_offsetU = m_limitsU.Upper;
				}

				if(m_offsetV > m_limitsV.Upper)
				{
					m_offsetV = m_limitsV.Lower;
				}
				else if(m_offsetV < m_limitsV.Lower)
				{
					m_offsetV = m_limitsV.Upper;
				}
			}

			m_material.SetTextureOffset(k_mainTexture, new Vector2(m_offsetU, m_offsetV));
		}
	}

}
