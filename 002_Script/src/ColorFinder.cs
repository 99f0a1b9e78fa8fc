/// <summary>
/// The colour finders' shared callback type: a colour was picked.
/// </summary>
public class ColorFinder
{
    public delegate void ColorTileDelegate(ColorTile colorTile);
}
