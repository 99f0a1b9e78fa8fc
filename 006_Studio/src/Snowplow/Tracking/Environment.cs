namespace Studio.Snowplow.Tracking
{
    /// <summary>
    /// Test is a local collector, reached over plain http.
    /// </summary>
    public enum Environment
    {
        Production,
        Test
    }
}
