namespace Script.Preference
{
    /// <summary>
    /// Value snapshot of the floating tooltip shown while a part is grabbed.
    /// </summary>
    public struct FloatingTooltipForGrabbingPartPreferencesData
    {
        public bool HasDismissedTooltip { get; set; }
    }
}
