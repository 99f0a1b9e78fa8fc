using UnityEngine;

/// <summary>
/// The building palette panel of the build-mode scene; Current is set while it is open. Its parts list is in no file of the first commit, so only its collapsed state (collapsed at the start) is kept.
/// </summary>
public class BuildingPalettePanel : MonoBehaviour
{
    public static BuildingPalettePanel Current { get; private set; }

    public bool IsCollapsed { get; private set; } = true;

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
    }

    public void ShowReplaceMode()
    {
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
