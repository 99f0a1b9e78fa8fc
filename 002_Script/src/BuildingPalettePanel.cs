using UnityEngine;

/// <summary>
/// The building palette panel of the build-mode scene; Current is set while it is open. Its parts list is in no file of the first commit, so only its collapsed state (collapsed at the start) and its mode are kept.
/// </summary>
public class BuildingPalettePanel : MonoBehaviour
{
    public static BuildingPalettePanel Current { get; private set; }

    public bool IsCollapsed { get; private set; } = true;

    /// <summary>
    /// True while a part picked replaces the selected parts; false while it is added to the model.
    /// </summary>
    public bool IsReplaceMode { get; private set; }

    public void collapse()
    {
        IsCollapsed = true;
    }

    public void ExpandOrCollapse()
    {
        IsCollapsed = !IsCollapsed;
    }

    public void SwitchBuildingPaletteMode()
    {
        IsReplaceMode = !IsReplaceMode;
    }

    /// <summary>
    /// Shows the palette in the mode that replaces the selected parts with the one picked.
    /// </summary>
    public void ShowReplaceMode()
    {
        IsReplaceMode = true;
    }

    private void Awake()
    {
        Current = this;
    }

    private void OnDestroy()
    {
        if (Current == this)
        {
            Current = null;
        }
    }
}
