namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// Reports the program's usage events.
    /// </summary>
    public interface IStudioAnalyticsService
    {
        /// <summary>
        /// Whether this run's launch has been reported.
        /// </summary>
        bool IsReportLaunch { get; set; }

        void ReportLaunch(string message);
    }
}
