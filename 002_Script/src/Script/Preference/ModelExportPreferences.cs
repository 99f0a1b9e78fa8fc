/*
 * Holds the single LXFML export version preference in a serialized asset and converts it to and
 * from a ModelExportPreferencesData snapshot, with DefaultData built from the preference's default
 * value.
 */
using Script.UI_Script.Exporter;
using Studio.PreferencesFramework;
using Infohazard.Core;
using UnityEngine;

namespace Script.Preference
{
    [CreateAssetMenu(fileName = "ModelExportPreferences", menuName = "Preferences/ModelExportPreferences")]
    public class ModelExportPreferences : ScriptableObject, IModelExportPreferences,
        IPreferences<ModelExportPreferencesData>
    {
        private const string k_AssetSaveLocation = "Data/Preferences/BasePlatePreferences";

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<LXFMLVersion>))]
        private ScriptableObject _lxfmlExportVersion;

        /// <summary>
        /// Reading copies the current value into a new struct, and assigning writes it straight
        /// back; this class raises no change event of its own.
        /// </summary>
        public ModelExportPreferencesData Data
        {
            get
            {
                return new ModelExportPreferencesData()
                {
                    LXFMLExportVersion = LXFMLExportVersion.Value
                };
            }
            set
            {
                LXFMLExportVersion.Value = value.LXFMLExportVersion;
            }
        }
        public ModelExportPreferencesData DefaultData => new ModelExportPreferencesData()
        {
            LXFMLExportVersion = LXFMLExportVersion.DefaultValue
        };

        public string Key => typeof(ModelExportPreferences).FullName;
        /// <summary>
        /// An unassigned field makes this cast return null, and an asset that does not implement
        /// the interface throws InvalidCastException.
        /// </summary>
        public IPreference<LXFMLVersion> LXFMLExportVersion => (IPreference<LXFMLVersion>)_lxfmlExportVersion;
    }

    public struct ModelExportPreferencesData
    {
        public LXFMLVersion LXFMLExportVersion { get; set; }

        public bool Equals(ModelExportPreferencesData other)
        {
            return LXFMLExportVersion == other.LXFMLExportVersion;
        }

        public override bool Equals(object obj)
        {
            if (obj is ModelExportPreferencesData asData)
            {
                return Equals(asData);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // The enum's underlying integer is used directly as the hash, so a member whose
            // underlying value is 3 hashes to 3, which agrees with Equals comparing only this
            // field.
            return (int)LXFMLExportVersion;
        }
    }
}
