namespace Studio.Snowplow.Tracking
{
    /// <summary>
    /// An event or a context: its name, its schema and its data.
    /// </summary>
    public interface ITrackingContext
    {
        string Name { get; }

        string Schema { get; }

        object Data { get; }
    }
}
