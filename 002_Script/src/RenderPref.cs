using UnityEngine;

/// <summary>
/// The render window's preferences: the renderer, the image's format and size, the floor colour and the camera
/// preset in use, all but the renderer read from the player prefs.
/// </summary>
public class RenderPref
{
    /// <summary>
    /// The renderers: the in-program one and POV-Ray, for a picture or an animation.
    /// </summary>
    public enum RendererT
    {
        Eyesight,
        POVRay,
        POVRayAnimation
    }

    /// <summary>
    /// The formats a render can be saved in.
    /// </summary>
    public enum ImageFormatT
    {
        PNG,
        BMP
    }

    public const string Eyesight_DefaultPresetName = "Default";

    private const string k_KeyPrefix = "RenderPref.";

    private const string k_CameraPresetKey = "RenderPref.Eyesight_Camera_PresetName";

    private static RenderPref s_instance;

    public static RenderPref Instance => s_instance ??= new RenderPref();

    /// <summary>
    /// The name of the camera preset in use; null when none was chosen.
    /// </summary>
    public string Eyesight_Camera_PresetName
    {
        get => PlayerPrefs.HasKey(k_CameraPresetKey) ? PlayerPrefs.GetString(k_CameraPresetKey) : null;
        set => PlayerPrefs.SetString(k_CameraPresetKey, value);
    }

    /// <summary>
    /// The renderer last asked for.
    /// </summary>
    public RendererT RendererType { get; set; }

    public ImageFormatT ImageFormat => (ImageFormatT)PlayerPrefs.GetInt(k_KeyPrefix + nameof(ImageFormat), (int)ImageFormatT.PNG);

    /// <summary>
    /// The file extension of a format, without the dot: "png", "bmp".
    /// </summary>
    public static string ImageExtension(ImageFormatT format)
    {
        return format.ToString().ToLowerInvariant();
    }

    /// <summary>
    /// True when the custom width and height are used instead of ImageWidth and ImageHeight.
    /// </summary>
    public bool IsCustomSize => PlayerPrefs.GetInt(k_KeyPrefix + nameof(IsCustomSize), 0) != 0;

    public int CustomWidth => PlayerPrefs.GetInt(k_KeyPrefix + nameof(CustomWidth), 800);

    public int CustomHeight => PlayerPrefs.GetInt(k_KeyPrefix + nameof(CustomHeight), 600);

    public int ImageWidth => PlayerPrefs.GetInt(k_KeyPrefix + nameof(ImageWidth), 1024);

    public int ImageHeight => PlayerPrefs.GetInt(k_KeyPrefix + nameof(ImageHeight), 768);

    /// <summary>
    /// The colour of the floor under the model; white unless the player prefs hold one.
    /// </summary>
    public Color Eyesight_FloorColor => new Color(PlayerPrefs.GetFloat(k_KeyPrefix + "Eyesight_FloorColor.r", 1f), PlayerPrefs.GetFloat(k_KeyPrefix + "Eyesight_FloorColor.g", 1f),
        PlayerPrefs.GetFloat(k_KeyPrefix + "Eyesight_FloorColor.b", 1f), PlayerPrefs.GetFloat(k_KeyPrefix + "Eyesight_FloorColor.a", 1f));
}
