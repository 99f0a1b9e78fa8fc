/*
 * Records, as one stored flag, whether the floating tooltip shown while grabbing a part was
 * dismissed.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
    public interface IFloatingTooltipForGrabbingPartPreferences : IPreferences<FloatingTooltipForGrabbingPartPreferencesData>
    {
        IPreference<bool> HasDismissedTooltip { get; }
    }
}
