namespace Script.GuidedShoot
{
    /// <summary>
    /// The settings of one render: whether it renders an animation of the steps.
    /// </summary>
    public class RenderConfig
    {
        public bool IsAnim { get; set; }
    }
}
