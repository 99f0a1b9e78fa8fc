using UnityEngine;

namespace Script.Preference
{
    /// <summary>
    /// The display settings of IAppearancePreferences read or written together.
    /// </summary>
    public struct AppearancePreferencesData
    {
        public Color BackGroundColor { get; set; }
        public bool OutlineEdge { get; set; }
        public int RenderingQuality { get; set; }
        public bool DuplexGround { get; set; }
        public bool UseMaxFrameRate60 { get; set; }
        public bool ShowOriginIndicator { get; set; }
        public bool UseLargeGizmo { get; set; }
    }
}
