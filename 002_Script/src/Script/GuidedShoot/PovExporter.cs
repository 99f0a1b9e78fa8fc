namespace Script.GuidedShoot
{
    /// <summary>
    /// A render of the model written out for POV-Ray.
    /// </summary>
    public class PovExporter
    {
    }
}
