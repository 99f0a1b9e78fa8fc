/// <summary>
/// One picture of a gallery model and its thumbnail.
/// </summary>
public class BLMImageWithThumb
{
    public BLMImage dmImage;
    public BLMImage dmThumbnail;
}
