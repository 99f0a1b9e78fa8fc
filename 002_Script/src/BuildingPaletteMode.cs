/// <summary>
/// How the building palette groups its parts.
/// </summary>
public enum BuildingPaletteMode
{
    BuildingLego,
    BL,
    Color,
    Shape,
}
