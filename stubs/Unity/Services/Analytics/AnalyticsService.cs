// Stand-in for Unity.Services.Analytics.AnalyticsService: records whether collection runs, flushes and deletion
// requests, and sends nothing.
namespace Unity.Services.Analytics
{
    public class AnalyticsService : IAnalyticsService
    {
        public static IAnalyticsService Instance { get; } = new AnalyticsService();

        /// <summary>Stand-in only: whether data collection is on.</summary>
        public bool IsCollecting { get; private set; }

        /// <summary>Stand-in only: how many flushes and deletion requests were made.</summary>
        public int FlushCount { get; private set; }

        public int DeletionRequestCount { get; private set; }

        public void StartDataCollection() => IsCollecting = true;

        public void StopDataCollection() => IsCollecting = false;

        public void Flush() => FlushCount++;

        public void RequestDataDeletion() => DeletionRequestCount++;

        public string GetAnalyticsUserID() => "stand-in-user";
    }
}
