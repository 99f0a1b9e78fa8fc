using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One promo banner of the welcome screen: its weight in the pick (value), picture file, texts, link and how it
/// is shown ("once", "nps" or other).
/// </summary>
public class BannerInfo
{
    public int value;
    public string imagePath;
    public string buttonText;
    public string label;
    public string displayingMode;
    public string linkURL;

    [JsonIgnore]
    public byte[] CachedImageBytes;

    [JsonIgnore]
    public Texture2D CachedTexture2D;
}
