using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
	/// <summary>
	/// Returns the content position that puts the child at the viewport origin. Example: viewport
	/// (0,0), child (400,-50) gives (-400,50).
	/// </summary>
	public static class ScrollRectExtensions
	{
		/// <summary>
		/// Gets a child's anchored position within a scrollview set that will bring said child into view.
		/// </summary>
		/// <param name="instance"> The scroll-rect instance. </param>
		/// <param name="child"> The child object. </param>
		public static Vector2 GetSnapToPositionToBringChildIntoView ( this ScrollRect instance, RectTransform child )
		{
			// Forces a layout pass so the local positions read below are current this frame.
			Canvas.ForceUpdateCanvases ();
			Vector2 viewportLocalPosition = instance.viewport.localPosition;
			Vector2 childLocalPosition = child.localPosition;
			var snapPosition = new Vector2 (
				 0f - (viewportLocalPosition.x + childLocalPosition.x),
				 0f - (viewportLocalPosition.y + childLocalPosition.y)
			 );
			return snapPosition;
		}

	}
}
