using UnityEngine;
using Zenject;

/// <summary>
/// The colour tile of the building palette; Current is set while it is shown. A click opens the colour finder, whose
/// pick becomes the palette's colour.
/// </summary>
public class ColorTileForBuildingPalette : MonoBehaviour
{
    public static ColorTileForBuildingPalette Current { get; private set; }

    private IColorFinder _colorFinder;

    [Inject]
    public void Init(IColorFinder colorFinder)
    {
        _colorFinder = colorFinder;
        _colorFinder.onColorSelected += colorTile => HandleColorSelected(colorTile.LDrawColorCode);
    }

    public void OnClick()
    {
        _colorFinder.IsHide = false;
    }

    /// <summary>
    /// Makes colorCode the building palette's colour, which it gives its parts of the current colour (16).
    /// </summary>
    public void HandleColorSelected(int colorCode)
    {
        BLStudio.Instance.BuildingPaletteColor = new ColorTile(colorCode);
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
