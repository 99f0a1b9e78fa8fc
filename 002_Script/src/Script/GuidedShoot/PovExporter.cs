namespace Script.GuidedShoot
{
    /// <summary>
    /// A render of the model written out for POV-Ray.
    /// </summary>
    public class PovExporter
    {
        public PovExporter(PovConfig config)
        {
            Config = config;
        }

        /// <summary>
        /// The render's image, camera and scene settings.
        /// </summary>
        public PovConfig Config { get; }
    }
}
