/*
 * Display settings for the 3D view, each a PlayerPrefsPreference under the Appearance. prefix.
 * Data reads or writes all seven at once, one preference after another. DefaultData gathers each
 * default, so assigning it to Data restores them all. The background colour is stored as text
 * through ColorToText and TextToColor; the other values use the preference's own storage.
 */
using System.Globalization;
using System.Linq;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference
{
    /// <summary>
    /// Display settings for the 3D view, each kept in the player prefs under "Appearance." and its name.
    /// </summary>
    public class AppearancePreferences : IAppearancePreferences
    {
        private const string k_KeyPrefix = "Appearance.";

        /// <summary>
        /// The light grey default is stored as "0.85,0.85,0.85,1" by ColorToText.
        /// </summary>
        public IPreference<Color> BackGroundColor { get; } = new PlayerPrefsPreference<Color>(k_KeyPrefix + "BackGroundColor",
            new Color(0.85f, 0.85f, 0.85f, 1f), ColorToText, TextToColor);
        public IPreference<bool> OutlineEdge { get; } = new PlayerPrefsPreference<bool>(k_KeyPrefix + "OutlineEdge", true);
        /// <summary>
        /// Stored as a plain int; its range is not checked here.
        /// </summary>
        public IPreference<int> RenderingQuality { get; } = new PlayerPrefsPreference<int>(k_KeyPrefix + "RenderingQuality", 2);
        public IPreference<bool> DuplexGround { get; } = new PlayerPrefsPreference<bool>(k_KeyPrefix + "DuplexGround", false);
        public IPreference<bool> UseMaxFrameRate60 { get; } = new PlayerPrefsPreference<bool>(k_KeyPrefix + "UseMaxFrameRate60", true);
        public IPreference<bool> ShowOriginIndicator { get; } = new PlayerPrefsPreference<bool>(k_KeyPrefix + "ShowOriginIndicator", false);
        public IPreference<bool> UseLargeGizmo { get; } = new PlayerPrefsPreference<bool>(k_KeyPrefix + "UseLargeGizmo", false);

        public AppearancePreferencesData Data
        {
            get
            {
                return new AppearancePreferencesData
                {
                    BackGroundColor = BackGroundColor.Value,
                    OutlineEdge = OutlineEdge.Value,
                    RenderingQuality = RenderingQuality.Value,
                    DuplexGround = DuplexGround.Value,
                    UseMaxFrameRate60 = UseMaxFrameRate60.Value,
                    ShowOriginIndicator = ShowOriginIndicator.Value,
                    UseLargeGizmo = UseLargeGizmo.Value,
                };
            }
            set
            {
                // The preferences are written in this order, each under its own key.
                BackGroundColor.Value = value.BackGroundColor;
                OutlineEdge.Value = value.OutlineEdge;
                RenderingQuality.Value = value.RenderingQuality;
                DuplexGround.Value = value.DuplexGround;
                UseMaxFrameRate60.Value = value.UseMaxFrameRate60;
                ShowOriginIndicator.Value = value.ShowOriginIndicator;
                UseLargeGizmo.Value = value.UseLargeGizmo;
            }
        }

        public AppearancePreferencesData DefaultData
        {
            get
            {
                return new AppearancePreferencesData
                {
                    BackGroundColor = BackGroundColor.DefaultValue,
                    OutlineEdge = OutlineEdge.DefaultValue,
                    RenderingQuality = RenderingQuality.DefaultValue,
                    DuplexGround = DuplexGround.DefaultValue,
                    UseMaxFrameRate60 = UseMaxFrameRate60.DefaultValue,
                    ShowOriginIndicator = ShowOriginIndicator.DefaultValue,
                    UseLargeGizmo = UseLargeGizmo.DefaultValue,
                };
            }
        }

        /// <summary>
        /// The namespace-qualified type name, Script.Preference.AppearancePreferences.
        /// </summary>
        public string Key => typeof(AppearancePreferences).FullName;

        /// <summary>
        /// Joins r, g, b and a with commas using the invariant culture, so opaque white is
        /// "1,1,1,1" whatever the system's decimal separator.
        /// </summary>
        private static string ColorToText(Color color)
        {
            return string.Join(",", new[] { color.r, color.g, color.b, color.a }
                .Select(c => c.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Expects the ColorToText format. Fewer than four parts or a non-number throws, and extra
        /// parts are ignored.
        /// </summary>
        private static Color TextToColor(string text)
        {
            var parts = text.Split(',');
            return new Color(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture),
                float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
        }
    }
}
