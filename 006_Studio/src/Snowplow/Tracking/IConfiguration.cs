namespace Studio.Snowplow.Tracking
{
    /// <summary>
    /// The tracker's namespace, application id, environment and collector endpoint.
    /// </summary>
    public interface IConfiguration
    {
        string Namespace { get; }

        string AppId { get; }

        Environment Environment { get; }

        string CollectorEndpoint { get; }
    }
}
