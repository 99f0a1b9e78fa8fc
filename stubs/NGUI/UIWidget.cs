// Stand-in for NGUI's UIWidget: a rectangle of a given size, depth and colour around its transform; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
    /// <summary>
    /// color and pivotOffset are plain fields here; in NGUI both are properties, and pivotOffset is
    /// read-only, derived from the pivot.
    /// </summary>
    public Color color = Color.white;
    public Vector2 pivotOffset = new Vector2(0.5f, 0.5f);

    [SerializeField]
    protected int mWidth = 100;
    [SerializeField]
    protected int mHeight = 100;
    [SerializeField]
    protected int mDepth;

    public virtual int width
    {
        get => mWidth;
        set => mWidth = Mathf.Max(2, value);
    }

    public virtual int height
    {
        get => mHeight;
        set => mHeight = Mathf.Max(2, value);
    }

    public int depth
    {
        get => mDepth;
        set => mDepth = value;
    }

    public Vector3 localCenter => new Vector3((0.5f - pivotOffset.x) * mWidth, (0.5f - pivotOffset.y) * mHeight, 0f);

    // Bottom-left, top-left, top-right, bottom-right, in world space.
    public override Vector3[] worldCorners
    {
        get
        {
            float x0 = -pivotOffset.x * mWidth;
            float y0 = -pivotOffset.y * mHeight;
            float x1 = x0 + mWidth;
            float y1 = y0 + mHeight;
            return new[]
            {
                transform.TransformPoint(new Vector3(x0, y0, 0f)),
                transform.TransformPoint(new Vector3(x0, y1, 0f)),
                transform.TransformPoint(new Vector3(x1, y1, 0f)),
                transform.TransformPoint(new Vector3(x1, y0, 0f)),
            };
        }
    }

    public void SetRect(float x, float y, float width, float height)
    {
        this.width = Mathf.RoundToInt(width);
        this.height = Mathf.RoundToInt(height);
        transform.localPosition = new Vector3(x + pivotOffset.x * width, y + pivotOffset.y * height, transform.localPosition.z);
    }
}
