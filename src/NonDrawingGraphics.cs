using UnityEngine.UI;

/// <summary>
/// Invisible graphic: a raycast target that draws nothing (the tutorial's copy of a hinted button)
/// </summary>
public class NonDrawingGraphics : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
