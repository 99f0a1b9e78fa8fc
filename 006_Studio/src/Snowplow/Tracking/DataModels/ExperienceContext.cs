namespace Studio.Snowplow.Tracking.DataModels
{
    /// <summary>
    /// The experience an event comes from: its environment, locale and version.
    /// </summary>
    public class ExperienceContext : ITrackingContext
    {
        public enum Environment
        {
            development,
            production
        }

        public ExperienceContext(Environment environment, string locale, string version)
        {
            Data = new { environment = environment.ToString(), locale, version };
        }

        public string Name => "experience";

        public string Schema => "iglu:com.studio/experience/jsonschema/1-0-0";

        public object Data { get; }
    }
}
