// Stand-in for Unity.Services.Analytics.IAnalyticsService: the engine's analytics collection switches.
namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        void StartDataCollection();

        void StopDataCollection();

        void Flush();

        void RequestDataDeletion();

        string GetAnalyticsUserID();
    }
}
