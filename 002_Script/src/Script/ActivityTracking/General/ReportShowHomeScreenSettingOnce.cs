/*
 * On initialization, sends one analytics event recording whether the home screen is set to show on
 * start. The event is skipped on the first run and whenever a marker preference key already reads
 * back a value; otherwise the marker is written and then the event is reported, so later starts
 * find the marker and skip.
 */
using Script.PriviNex.Analytics;
using Script.Preference;
using Studio.PreferencesFramework;
using Zenject;

namespace Script.ActivityTracking.General
{
    public class ReportShowHomeScreenSettingOnce : IInitializable
    {
        public const string ReportedEventPreferenceKeyName = "ReportedHomeScreenSettings";
        public const string ReportedEventStoredValue = "1";
        private readonly Preferences _preferences;
        private readonly IHomeScreenPreferences _homeScreenPreferences;
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly IPreferenceReader _preferenceReader;
        private readonly IPreferenceWriter _preferenceWriter;

        public ReportShowHomeScreenSettingOnce(Preferences preferences,
                                               IHomeScreenPreferences homeScreenPreferences,
                                               IPreferenceReader preferenceReader,
                                               IPreferenceWriter preferenceWriter,
                                               IStudioAnalyticsService studioAnalyticsService)
        {
            _preferences = preferences;
            _homeScreenPreferences = homeScreenPreferences;
            _preferenceReader = preferenceReader;
            _preferenceWriter = preferenceWriter;
            _studioAnalyticsService = studioAnalyticsService;
        }

        public void Initialize()
        {
            if (!ShouldReportEvent())
            {
                return;
            }

            // The marker is written before reporting, so a failure while reporting still leaves it
            // set and the event is not retried on later starts.
            _preferenceWriter.Write(ReportedEventPreferenceKeyName, ReportedEventStoredValue);
            Report(_homeScreenPreferences.ShowOnStart.Value);
        }

        /// <summary>
        /// True only when this is not the first run and the marker key reads back null; any stored
        /// value, not just "1", counts as already reported.
        /// </summary>
        public bool ShouldReportEvent()
        {
            return !_preferences.BLStudioConfig.IsTheFirstRun && _preferenceReader.Read(ReportedEventPreferenceKeyName) == null;
        }

        void Report(bool showWelcomeScreenOnStart)
        {
            DisplayHomeScreenOnStartPreferenceEvent analyticsEvent = new DisplayHomeScreenOnStartPreferenceEvent(showWelcomeScreenOnStart);
            _studioAnalyticsService.ReportAnalyticsEvent(analyticsEvent);
        }
    }
}
