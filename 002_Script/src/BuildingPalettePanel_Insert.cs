using UnityEngine;

/// <summary>
/// The building palette panel that adds parts to the model, with its search box.
/// </summary>
public class BuildingPalettePanel_Insert : MonoBehaviour
{
    public static BuildingPalettePanel_Insert Current { get; private set; }

    /// <summary>
    /// The text the palette's parts are filtered by; empty shows them all.
    /// </summary>
    public string SearchKeyword { get; set; } = "";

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
