namespace Script.GuidedShoot
{
    /// <summary>
    /// A render asked for from the render window, with its settings.
    /// </summary>
    public class RenderInfo
    {
        public RenderConfig config = new RenderConfig();
    }
}
