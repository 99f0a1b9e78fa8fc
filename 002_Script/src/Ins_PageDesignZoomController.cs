/// <summary>
/// The zoom of the page design view (1 shows the page at its own size).
/// </summary>
public class Ins_PageDesignZoomController
{
    public float ZoomValue { get; private set; } = 1f;

    /// <summary>
    /// A zoom that is not above 0 is refused.
    /// </summary>
    public bool TrySetZoomValue(float zoomValue)
    {
        if (zoomValue <= 0f)
        {
            return false;
        }
        ZoomValue = zoomValue;
        return true;
    }
}
