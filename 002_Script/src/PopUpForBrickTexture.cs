/// <summary>
/// The context menu of the palette's part tiles: the palette and item the menu acts on.
/// </summary>
public class PopUpForBrickTexture
{
    public static BrickPalette CurrentPalette;

    public static BucketItem CurrentItem;
}
