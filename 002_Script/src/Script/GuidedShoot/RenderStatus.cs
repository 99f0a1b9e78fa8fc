namespace Script.GuidedShoot
{
    /// <summary>
    /// Where a render job stands in the render queue.
    /// </summary>
    public enum RenderStatus
    {
        READY,
        RENDERING,
        DONE
    }
}
