using UnityEngine;

/// <summary>
/// The colour tile of the building palette; Current is set while it is shown. Its colour list is in no file of the first commit.
/// </summary>
public class ColorTileForBuildingPalette : MonoBehaviour
{
    public static ColorTileForBuildingPalette Current { get; private set; }

    public void OnClick()
    {
    }

    public void HandleColorSelected(int colorCode)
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
