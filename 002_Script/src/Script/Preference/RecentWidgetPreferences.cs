/*
 * Stores a widget's width, height, position and hidden state as five separately serialized
 * preference assets and maps them to and from a RecentWidgetPreferencesData snapshot. Reading Data
 * or DefaultData builds a new struct from the current or default values, and assigning Data writes
 * each value back in turn. Unlike the search preferences, this class raises no event when values
 * change.
 */
using System;
using Studio.PreferencesFramework;
using Infohazard.Core;
using UnityEngine;

namespace Script.Preference
{
    [CreateAssetMenu(fileName = "RecentWidgetPreferences",
        menuName = "Preferences/RecentWidgetPreferences")]
    public class RecentWidgetPreferences : ScriptableObject, IRecentWidgetPreferences,
        IPreferences<RecentWidgetPreferencesData>
    {
        private const string k_AssetSaveLocation = "Data/Preferences/RecentWidgetPreferences";

        /// <summary>
        /// Width, height and both position values are integer preferences; nothing here limits
        /// their range, so zero or negative values pass through unchanged.
        /// </summary>
        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<int>))]
        private ScriptableObject _width;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<int>))]
        private ScriptableObject _height;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<int>))]
        private ScriptableObject _posX;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<int>))]
        private ScriptableObject _posY;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _isHidden;

        /// <summary>
        /// The casts run on every access: a missing asset gives null and a mismatched asset type
        /// throws InvalidCastException.
        /// </summary>
        public IPreference<int> Width => (IPreference<int>)_width;
        public IPreference<int> Height => (IPreference<int>)_height;
        public IPreference<int> PosX => (IPreference<int>)_posX;
        public IPreference<int> PosY => (IPreference<int>)_posY;
        public IPreference<bool> IsHidden => (IPreference<bool>)_isHidden;

        #region IPreferences Implementation

        public RecentWidgetPreferencesData Data
        {
            get
            {
                return new RecentWidgetPreferencesData()
                {
                    Width = Width.Value,
                    Height = Height.Value,
                    PosX = PosX.Value,
                    PosY = PosY.Value,
                    IsHidden = IsHidden.Value,
                };
            }

            set
            {
                // Each write goes to its own preference in turn, so a listener on one preference
                // can see the later ones still holding their previous values.
                Width.Value = value.Width;
                Height.Value = value.Height;
                PosX.Value = value.PosX;
                PosY.Value = value.PosY;
                IsHidden.Value = value.IsHidden;
            }
        }

        public RecentWidgetPreferencesData DefaultData
        {
            get
            {
                return new RecentWidgetPreferencesData()
                {
                    Width = Width.DefaultValue,
                    Height = Height.DefaultValue,
                    PosX = PosX.DefaultValue,
                    PosY = PosY.DefaultValue,
                    IsHidden = IsHidden.DefaultValue,
                };
            }
        }

        /// <summary>
        /// The namespace-qualified class name serves as the key and is the same for every instance.
        /// </summary>
        public string Key => typeof(RecentWidgetPreferences).FullName;

        #endregion
    }

    public struct RecentWidgetPreferencesData : IEquatable<RecentWidgetPreferencesData>
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int PosX { get; set; }
        public int PosY { get; set; }
        public bool IsHidden { get; set; }

        public bool Equals(RecentWidgetPreferencesData other)
        {
            // Equal only when all five fields match; for example, the same size and position with
            // IsHidden true versus false are not equal.
            return Width == other.Width &&
                   Height == other.Height &&
                   PosX == other.PosX &&
                   PosY == other.PosY &&
                   IsHidden == other.IsHidden;
        }

        public override bool Equals(object obj)
        {
            if (obj is RecentWidgetPreferencesData asData)
            {
                return Equals(asData);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Combines exactly the fields Equals compares, so equal snapshots always give equal
            // hashes.
            return HashCode.Combine(Width, Height, PosX, PosY, IsHidden);
        }
    }
}
