/// <summary>
/// An image of the older online API, by address ("//file.privinex.com/..." for its file host).
/// </summary>
public class BLMImage
{
    public string url;
}
