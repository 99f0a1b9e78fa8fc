/*
 * Keeps two reference-image settings, the size unit and whether the lock explanation is shown, in
 * serialized preference assets and copies them to and from a ReferenceImagePreferencesData
 * snapshot, with DefaultData taken from each preference's default.
 */
using Studio.PreferencesFramework;
using Infohazard.Core;
using UnityEngine;

namespace Script.Preference
{
    [CreateAssetMenu(fileName = "ReferenceImagePreferences",
        menuName = "Preferences/ReferenceImagePreferences")]
    public class ReferenceImagePreferences : ScriptableObject, IReferenceImagePreferences,
        IPreferences<ReferenceImagePreferencesData>
    {
        [SerializeField, Expandable(saveLocation: "Data/Preferences/ReferenceImage", interfaceType: typeof(IPreference<ReferenceImageSizeUnit>))]
        private ScriptableObject _sizeUnitPreference;

        [SerializeField, Expandable(saveLocation: "Data/Preferences/ReferenceImage", interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _showLockExplanationPreference;
        
        /// <summary>
        /// A missing asset casts to null and a mismatched one throws InvalidCastException.
        /// </summary>
        public IPreference<ReferenceImageSizeUnit> SizeUnit => (IPreference<ReferenceImageSizeUnit>)_sizeUnitPreference;
        public IPreference<bool> ShowLockExplanation => (IPreference<bool>)_showLockExplanationPreference;

        #region IPreferences Implementation

        public ReferenceImagePreferencesData Data
        {
            get
            {
                return new ReferenceImagePreferencesData()
                {
                    ShowLockExplanation = ShowLockExplanation.Value,
                    SizeUnit = SizeUnit.Value,
                };
            }

            set
            {
                // ShowLockExplanation is written before SizeUnit, and this class raises no event
                // of its own for either change.
                ShowLockExplanation.Value = value.ShowLockExplanation;
                SizeUnit.Value = value.SizeUnit;
            }
        }

        public ReferenceImagePreferencesData DefaultData
        {
            get
            {
                return new ReferenceImagePreferencesData()
                {
                    SizeUnit = SizeUnit.DefaultValue,
                    ShowLockExplanation = ShowLockExplanation.DefaultValue,
                };
            }
        }

        /// <summary>
        /// The key is the class's full name, shared by every instance of this asset type.
        /// </summary>
        public string Key => typeof(ReferenceImagePreferences).FullName;

        #endregion
    }

    /// <summary>
    /// Declares no Equals or GetHashCode of its own, so equality uses the default ValueType
    /// behavior, which compares both fields.
    /// </summary>
    public struct ReferenceImagePreferencesData
    {
        public ReferenceImageSizeUnit SizeUnit { get; set; }
        public bool ShowLockExplanation { get; set; }
    }
}
