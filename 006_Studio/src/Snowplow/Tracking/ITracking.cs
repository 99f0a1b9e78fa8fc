namespace Studio.Snowplow.Tracking
{
    /// <summary>
    /// Sends events with their contexts for the subject (user and address) set last.
    /// </summary>
    public interface ITracking
    {
        void Track(ITrackingContext trackingEvent, ITrackingContext[] contexts);

        void SetSubject(string userId, string ipAddress);
    }
}
