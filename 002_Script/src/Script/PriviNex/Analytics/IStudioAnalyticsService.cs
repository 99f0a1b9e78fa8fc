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

        void ReportAnalyticsEvent(IAnalyticsEvent analyticsEvent);

        /// <summary>
        /// Reports an upload of a model to My Models, and whether it succeeded.
        /// </summary>
        void ReportUploadMoc(bool isSuccess);

        /// <summary>
        /// Reports that a feature was used, and how.
        /// </summary>
        void ReportFeatureUsage(string feature, string action);

        /// <summary>
        /// Records an action of the user or the program, such as a method it ran.
        /// </summary>
        void LogAction(string action);

        /// <summary>
        /// Reports the actions recorded in this run.
        /// </summary>
        void ReportActivityTrackingLog();

        /// <summary>
        /// Ends reporting as the program quits.
        /// </summary>
        void Terminate();
    }
}
