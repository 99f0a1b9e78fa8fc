namespace Script.Preference
{
    /// <summary>
    /// Value snapshot of the base plate preferences.
    /// </summary>
    public struct BasePlatePreferencesData
    {
        public bool IsHidden { get; set; }
        public bool IsAutoSized { get; set; }
        public int ManualStudSizeX { get; set; }
        public int ManualStudSizeZ { get; set; }
    }
}
