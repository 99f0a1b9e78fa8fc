/*
 * Exposes the axle and axle-pin snap-in settings by reading them from the injected preferences'
 * BLStudioConfig on every access, so no values are cached.
 */
using Studio.Connectivity;

namespace Script.Physics
{
    public class ConnectivityPreferencesService : IConnectivityPreferences
    {
        private readonly Preferences _preferences;

        public bool UseAxleSnapIn => _preferences.BLStudioConfig.UseAxleSnapIn;
        public bool UseAxlePinSnapIn => _preferences.BLStudioConfig.UseAxlePinSnapIn;

        public ConnectivityPreferencesService(Preferences preferences)
        {
            _preferences = preferences;
        }
    }
}
