/*
 * Records usage reports as strings in an in-memory list and writes each one to the Unity log;
 * nothing is sent anywhere else. Every Report method builds a prefixed line and passes it to
 * Record, so list and log always match. LogAction only buffers an action.
 * ReportActivityTrackingLog joins the buffered actions into one report and then empties the
 * buffer, so each batch is reported once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// Keeps this run's usage reports and writes each to the log.
    /// </summary>
    public class StudioAnalyticsService : IStudioAnalyticsService
    {
        private readonly List<string> _reports = new List<string>();
        private readonly List<string> _actions = new List<string>();

        /// <summary>
        /// Callers set and read this flag; nothing in this class reads it.
        /// </summary>
        public bool IsReportLaunch { get; set; }

        /// <summary>
        /// The reports made in this run, oldest first.
        /// </summary>
        public IReadOnlyList<string> Reports => _reports;

        public void ReportLaunch(string message)
        {
            Record("Launch: " + message);
        }

        public void ReportAnalyticsEvent(IAnalyticsEvent analyticsEvent)
        {
            Record(analyticsEvent.EventName);
        }

        public void ReportUploadMoc(bool isSuccess)
        {
            Record("UploadMoc: " + (isSuccess ? "succeeded" : "failed"));
        }

        public void ReportFeatureUsage(string feature, string action)
        {
            Record("Feature: " + feature + " " + action);
        }

        public void LogAction(string action)
        {
            _actions.Add(action);
        }

        public void ReportActivityTrackingLog()
        {
            // With no actions buffered, the report is "Activity: " with nothing after it.
            Record("Activity: " + string.Join(", ", _actions));
            _actions.Clear();
        }

        public void Terminate()
        {
            Record("Terminate");
        }

        private void Record(string report)
        {
            _reports.Add(report);
            Debug.Log("Analytics: " + report);
        }
    }
}
