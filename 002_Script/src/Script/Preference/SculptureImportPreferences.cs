/*
 * Collects the options for a sculpture import: a result size, skin and base thickness, brick
 * merging, layer colour fill, an up direction, ten Use flags named by dimensions from 1x2 to 2x8,
 * and flags for generating steps and a submodel. Each option lives in its own serialized
 * preference asset, reached through a typed accessor that casts the field. Data copies all
 * eighteen current values into a SculptureImportPreferencesData snapshot or writes a snapshot
 * back, and DefaultData builds the same snapshot from defaults. No change notification is raised
 * here.
 */
using Studio.BFF.Model;
using Studio.PreferencesFramework;
using Infohazard.Core;
using UnityEngine;

namespace Script.Preference
{
    [CreateAssetMenu(fileName = "SculptureImportPreferences",
        menuName = "Preferences/SculptureImportPreferences")]
    public class SculptureImportPreferences : ScriptableObject, ISculptureImportPreferences,
        IPreferences<SculptureImportPreferencesData>
    {
        /// <summary>
        /// Folder shared by all eighteen Expandable attributes below.
        /// </summary>
        private const string k_AssetSaveLocation = "Data/Preferences/SculptureImportPreferences";

        /// <summary>
        /// ResultSize, both thickness values and UpDirection are integers with no range check in
        /// this class, so any stored value, including zero or a negative number, passes through
        /// Data unchanged.
        /// </summary>
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<int>))]
        private ScriptableObject _resultSize;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<int>))]
        private ScriptableObject _skinThickness;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<int>))]
        private ScriptableObject _baseThickness;
        
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _mergeBricks;
        
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _fillColorsForLayers;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<int>))]
        private ScriptableObject _upDirection;
        
        /// <summary>
        /// Ten Use flags follow; each must also appear in the accessors, both Data members,
        /// DefaultData, the struct, Equals and GetHashCode, or it will be left out of snapshots or
        /// comparisons.
        /// </summary>
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _use1x2;
        
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _use1x3;
        
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _use1x4;
        
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _use1x6;
        
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _use1x8;
        
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _use2x2;
        
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _use2x3;
        
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _use2x4;
         
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _use2x6;
         
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _use2x8;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _generateSteps;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _generateSubModel;

        /// <summary>
        /// Every accessor casts its field on each access: an empty field yields null, which then
        /// throws NullReferenceException inside Data or DefaultData, and an asset with the wrong
        /// interface throws InvalidCastException.
        /// </summary>
        public IPreference<int> ResultSize => (IPreference<int>)_resultSize;
        public IPreference<int> SkinThickness => (IPreference<int>)_skinThickness;
        public IPreference<int> BaseThickness => (IPreference<int>)_baseThickness;
        public IPreference<bool> MergeBricks => (IPreference<bool>)_mergeBricks;
        public IPreference<bool> FillColorsForLayers => (IPreference<bool>)_fillColorsForLayers;
        public IPreference<int> UpDirection => (IPreference<int>)_upDirection;
        public IPreference<bool> Use1x2 => (IPreference<bool>)_use1x2;
        public IPreference<bool> Use1x3 => (IPreference<bool>)_use1x3;
        public IPreference<bool> Use1x4 => (IPreference<bool>)_use1x4;
        public IPreference<bool> Use1x6 => (IPreference<bool>)_use1x6;
        public IPreference<bool> Use1x8 => (IPreference<bool>)_use1x8;
        public IPreference<bool> Use2x2 => (IPreference<bool>)_use2x2;
        public IPreference<bool> Use2x3 => (IPreference<bool>)_use2x3;
        public IPreference<bool> Use2x4 => (IPreference<bool>)_use2x4;
        public IPreference<bool> Use2x6 => (IPreference<bool>)_use2x6;
        public IPreference<bool> Use2x8 => (IPreference<bool>)_use2x8;
        public IPreference<bool> GenerateSteps => (IPreference<bool>)_generateSteps;
        public IPreference<bool> GenerateSubModel => (IPreference<bool>)_generateSubModel;
        
        /// <summary>
        /// The getter and setter list the eighteen properties in the same order as the fields,
        /// which makes an omission easy to spot when a setting is added.
        /// </summary>
        public SculptureImportPreferencesData Data
        {
            get
            {
                // Builds a new struct each time, so a snapshot held by a caller does not track
                // later edits to the preferences.
                return new SculptureImportPreferencesData()
                {
                    ResultSize = ResultSize.Value,
                    SkinThickness = SkinThickness.Value,
                    BaseThickness = BaseThickness.Value,
                    MergeBricks = MergeBricks.Value,
                    FillColorsForLayers = FillColorsForLayers.Value,
                    UpDirection = UpDirection.Value,
                    Use1x2 = Use1x2.Value,
                    Use1x3 = Use1x3.Value,
                    Use1x4 = Use1x4.Value,
                    Use1x6 = Use1x6.Value,
                    Use1x8 = Use1x8.Value,
                    Use2x2 = Use2x2.Value,
                    Use2x3 = Use2x3.Value,
                    Use2x4 = Use2x4.Value,
                    Use2x6 = Use2x6.Value,
                    Use2x8 = Use2x8.Value,
                    GenerateSteps = GenerateSteps.Value,
                    GenerateSubModel = GenerateSubModel.Value
                };
            }

            set
            {
                // Writes happen one at a time in declaration order; a preference that notifies
                // listeners on change would do so mid-assignment, while later preferences still
                // hold their old values.
                ResultSize.Value = value.ResultSize;
                SkinThickness.Value = value.SkinThickness;
                BaseThickness.Value = value.BaseThickness;
                MergeBricks.Value = value.MergeBricks;
                FillColorsForLayers.Value = value.FillColorsForLayers;
                UpDirection.Value = value.UpDirection;
                Use1x2.Value = value.Use1x2;
                Use1x3.Value = value.Use1x3;
                Use1x4.Value = value.Use1x4;
                Use1x6.Value = value.Use1x6;
                Use1x8.Value = value.Use1x8;
                Use2x2.Value = value.Use2x2;
                Use2x3.Value = value.Use2x3;
                Use2x4.Value = value.Use2x4;
                Use2x6.Value = value.Use2x6;
                Use2x8.Value = value.Use2x8;
                GenerateSteps.Value = value.GenerateSteps;
                GenerateSubModel.Value = value.GenerateSubModel;
            }
        }
        
        /// <summary>
        /// Reads only DefaultValue from each preference, so getting the defaults leaves the current
        /// values untouched; they take effect only when this result is assigned to Data.
        /// </summary>
        public SculptureImportPreferencesData DefaultData
        {
            get
            {
                return new SculptureImportPreferencesData()
                {
                    ResultSize = ResultSize.DefaultValue,
                    SkinThickness = SkinThickness.DefaultValue,
                    BaseThickness = BaseThickness.DefaultValue,
                    MergeBricks = MergeBricks.DefaultValue,
                    FillColorsForLayers = FillColorsForLayers.DefaultValue,
                    UpDirection = UpDirection.DefaultValue,
                    Use1x2 = Use1x2.DefaultValue,
                    Use1x3 = Use1x3.DefaultValue,
                    Use1x4 = Use1x4.DefaultValue,
                    Use1x6 = Use1x6.DefaultValue,
                    Use1x8 = Use1x8.DefaultValue,
                    Use2x2 = Use2x2.DefaultValue,
                    Use2x3 = Use2x3.DefaultValue,
                    Use2x4 = Use2x4.DefaultValue,
                    Use2x6 = Use2x6.DefaultValue,
                    Use2x8 = Use2x8.DefaultValue,
                    GenerateSteps = GenerateSteps.DefaultValue,
                    GenerateSubModel = GenerateSubModel.DefaultValue
                };
            }
        }

        /// <summary>
        /// The key is the namespace-qualified class name, the same for every instance of this asset
        /// type and changed by renaming or moving the class.
        /// </summary>
        public string Key => typeof(SculptureImportPreferences).FullName;
    }

    /// <summary>
    /// Value snapshot of all eighteen settings; edits to a copy do not reach the preferences until
    /// it is assigned back to Data.
    /// </summary>
    public struct SculptureImportPreferencesData
    {
        public int ResultSize { get; set; }
        public int SkinThickness { get; set; }
        public int BaseThickness { get; set; }
        public bool MergeBricks { get; set; }
        public bool FillColorsForLayers { get; set; }
        public int UpDirection { get; set; }
        public bool Use1x2 { get; set; }
        public bool Use1x3 { get; set; }
        public bool Use1x4 { get; set; }
        public bool Use1x6 { get; set; }
        public bool Use1x8 { get; set; }
        public bool Use2x2 { get; set; }
        public bool Use2x3 { get; set; }
        public bool Use2x4 { get; set; }
        public bool Use2x6 { get; set; }
        public bool Use2x8 { get; set; }
        public bool GenerateSteps { get; set; }
        public bool GenerateSubModel { get; set; }

        /// <summary>
        /// Stops at the first differing field after comparing in order the four integers and
        /// fourteen flags; for example, two snapshots that differ only in Use2x8 are unequal.
        /// </summary>
        public bool Equals(SculptureImportPreferencesData other)
        {
            return ResultSize == other.ResultSize && 
                   SkinThickness == other.SkinThickness && 
                   BaseThickness == other.BaseThickness &&
                   MergeBricks == other.MergeBricks &&
                   FillColorsForLayers == other.FillColorsForLayers &&
                   UpDirection == other.UpDirection && 
                   Use1x2 == other.Use1x2 && Use1x3 == other.Use1x3 && Use1x4 == other.Use1x4 && Use1x6 == other.Use1x6 &&
                   Use1x8 == other.Use1x8 && Use2x2 == other.Use2x2 && Use2x3 == other.Use2x3 && Use2x4 == other.Use2x4 &&
                   Use2x6 == other.Use2x6 && Use2x8 == other.Use2x8 && GenerateSteps == other.GenerateSteps &&
                   GenerateSubModel == other.GenerateSubModel;
        }

        /// <summary>
        /// A boxed comparison succeeds only against another SculptureImportPreferencesData; null or
        /// any other type returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is SculptureImportPreferencesData asData)
            {
                return Equals(asData);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // An incremental HashCode is used because HashCode.Combine takes at most eight values
            // and this struct has eighteen.
            var hash = new System.HashCode();
            hash.Add(ResultSize);
            hash.Add(SkinThickness);
            hash.Add(BaseThickness);
            hash.Add(MergeBricks);
            hash.Add(FillColorsForLayers);
            hash.Add(UpDirection);
            hash.Add(Use1x2);
            hash.Add(Use1x3);
            hash.Add(Use1x4);
            hash.Add(Use1x6);
            hash.Add(Use1x8);
            hash.Add(Use2x2);
            hash.Add(Use2x3);
            hash.Add(Use2x4);
            hash.Add(Use2x6);
            hash.Add(Use2x8);
            hash.Add(GenerateSteps);
            hash.Add(GenerateSubModel);
            // Every field Equals compares is added, so equal snapshots give equal hashes;
            // System.HashCode is seeded per process, so the number differs between runs.
            return hash.ToHashCode();
        }
    }
}
