/*
 * Lists the units a reference image size can be given in, and holds preferences for the chosen
 * unit and the lock explanation, without deriving from IPreferences.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
    public enum ReferenceImageSizeUnit {
        Studs,
        Inches,
        Millimeters,
        Centimeters,
        LDrawUnits
    }
    
    public interface IReferenceImagePreferences
    {
        IPreference<ReferenceImageSizeUnit> SizeUnit { get; }
        IPreference<bool> ShowLockExplanation { get; }
    }
}
