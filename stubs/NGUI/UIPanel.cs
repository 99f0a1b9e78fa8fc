// Stand-in for NGUI's UIPanel: a clipping area with a depth; nothing is clipped or drawn.
using UnityEngine;

/// <summary>
/// Corners span a width-by-height box centred on clipOffset, whereas NGUI takes them from the clip
/// region or the camera.
/// </summary>
public class UIPanel : UIRect
{
    public Vector2 clipOffset;
    public int depth;
    public float alpha = 1f;
    public float width = 100f;
    public float height = 100f;

    public override Vector3[] worldCorners
    {
        get
        {
            float x0 = clipOffset.x - width / 2f;
            float y0 = clipOffset.y - height / 2f;
            return new[]
            {
                transform.TransformPoint(new Vector3(x0, y0, 0f)),
                transform.TransformPoint(new Vector3(x0, y0 + height, 0f)),
                transform.TransformPoint(new Vector3(x0 + width, y0 + height, 0f)),
                transform.TransformPoint(new Vector3(x0 + width, y0, 0f)),
            };
        }
    }
}
