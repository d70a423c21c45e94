/*
 * A UI Graphic that draws no geometry, so it can act as a raycast target without rendering
 * anything.
 */
using UnityEngine.UI;

public class EmptyGraphics : Graphic
{
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
	}
}
