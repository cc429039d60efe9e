using UnityEngine.UI;

namespace CoreFramework
{
	/// <summary>
	/// Invisible graphic that gives the UI raycaster a full-rect target without drawing anything.
	/// </summary>
	public class Raycastable : Graphic
	{
		public override void SetMaterialDirty()
		{
			// Don't do anything, we don't want to waste any CPU cycles.
		}

		public override void SetVerticesDirty()
		{
			// Don't do anything, we don't want to waste any CPU cycles.
		}

		protected override void OnPopulateMesh(VertexHelper vertexHelper)
		{
			// Emits no vertices, so nothing renders, yet the rect still takes raycasts.
			vertexHelper.Clear();
		}
	}
}
