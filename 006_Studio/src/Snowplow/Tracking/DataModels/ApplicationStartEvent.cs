namespace Studio.Snowplow.Tracking.DataModels
{
    /// <summary>
    /// The program has started, on the named platform.
    /// </summary>
    public class ApplicationStartEvent : ITrackingContext
    {
        public ApplicationStartEvent(string platform)
        {
            Data = new { platform };
        }

        public string Name => "application_start";

        public string Schema => "iglu:com.studio/application_start/jsonschema/1-0-0";

        public object Data { get; }
    }
}
