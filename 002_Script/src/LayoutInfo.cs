/// <summary>
/// Layout of the build-mode panels; changing the palette style raises onBuildingPalettePanelStyleChanged.
/// </summary>
public class LayoutInfo
{
    /// <summary>
    /// Handler type for onBuildingPalettePanelStyleChanged. It takes no arguments, so listeners
    /// read the new value from IsUseVerticalBuildingPalette.
    /// </summary>
    public delegate void VoidDelegate();

    public event VoidDelegate onBuildingPalettePanelStyleChanged;

    private bool m_IsUseVerticalBuildingPalette;

    public bool IsUseVerticalBuildingPalette
    {
        get { return m_IsUseVerticalBuildingPalette; }
        set
        {
            // Setting the same value returns early, so the event fires only on a real change. The
            // field is updated before the event, so handlers see the new value.
            if (m_IsUseVerticalBuildingPalette == value)
                return;
            m_IsUseVerticalBuildingPalette = value;
            onBuildingPalettePanelStyleChanged?.Invoke();
        }
    }

    /// <summary>
    /// Plain flags with no change event, unlike the palette style.
    /// </summary>
    public bool IsRightPanelMinimized { get; set; }

    public bool IsBuildingPalettePanelMinimized { get; set; }
}
