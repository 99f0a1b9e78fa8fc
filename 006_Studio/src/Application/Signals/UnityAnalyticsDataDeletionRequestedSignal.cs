namespace Studio.Application.Signals
{
    /// <summary>
    /// The user asked for the analytics data collected so far to be deleted.
    /// </summary>
    public class UnityAnalyticsDataDeletionRequestedSignal
    {
    }
}
