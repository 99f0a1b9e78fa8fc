using UnityEngine;

/// <summary>
/// The render window's preferences: the renderer, the image's format and size, the floor colour and the camera
/// preset in use, each kept in the player prefs.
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

    public RendererT RendererType
    {
        get => (RendererT)PlayerPrefs.GetInt(k_KeyPrefix + nameof(RendererType), (int)RendererT.Eyesight);
        set => PlayerPrefs.SetInt(k_KeyPrefix + nameof(RendererType), (int)value);
    }

    public ImageFormatT ImageFormat
    {
        get => (ImageFormatT)PlayerPrefs.GetInt(k_KeyPrefix + nameof(ImageFormat), (int)ImageFormatT.PNG);
        set => PlayerPrefs.SetInt(k_KeyPrefix + nameof(ImageFormat), (int)value);
    }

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
    public bool IsCustomSize
    {
        get => PlayerPrefs.GetInt(k_KeyPrefix + nameof(IsCustomSize), 0) != 0;
        set => PlayerPrefs.SetInt(k_KeyPrefix + nameof(IsCustomSize), value ? 1 : 0);
    }

    public int CustomWidth
    {
        get => PlayerPrefs.GetInt(k_KeyPrefix + nameof(CustomWidth), 800);
        set => PlayerPrefs.SetInt(k_KeyPrefix + nameof(CustomWidth), value);
    }

    public int CustomHeight
    {
        get => PlayerPrefs.GetInt(k_KeyPrefix + nameof(CustomHeight), 600);
        set => PlayerPrefs.SetInt(k_KeyPrefix + nameof(CustomHeight), value);
    }

    public int ImageWidth
    {
        get => PlayerPrefs.GetInt(k_KeyPrefix + nameof(ImageWidth), 1024);
        set => PlayerPrefs.SetInt(k_KeyPrefix + nameof(ImageWidth), value);
    }

    public int ImageHeight
    {
        get => PlayerPrefs.GetInt(k_KeyPrefix + nameof(ImageHeight), 768);
        set => PlayerPrefs.SetInt(k_KeyPrefix + nameof(ImageHeight), value);
    }

    /// <summary>
    /// The colour of the floor under the model; white until one is chosen.
    /// </summary>
    public Color Eyesight_FloorColor
    {
        get => new Color(PlayerPrefs.GetFloat(k_KeyPrefix + "Eyesight_FloorColor.r", 1f), PlayerPrefs.GetFloat(k_KeyPrefix + "Eyesight_FloorColor.g", 1f),
            PlayerPrefs.GetFloat(k_KeyPrefix + "Eyesight_FloorColor.b", 1f), PlayerPrefs.GetFloat(k_KeyPrefix + "Eyesight_FloorColor.a", 1f));
        set
        {
            PlayerPrefs.SetFloat(k_KeyPrefix + "Eyesight_FloorColor.r", value.r);
            PlayerPrefs.SetFloat(k_KeyPrefix + "Eyesight_FloorColor.g", value.g);
            PlayerPrefs.SetFloat(k_KeyPrefix + "Eyesight_FloorColor.b", value.b);
            PlayerPrefs.SetFloat(k_KeyPrefix + "Eyesight_FloorColor.a", value.a);
        }
    }
}
