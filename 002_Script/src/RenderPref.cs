using UnityEngine;

/// <summary>
/// The render window's preferences: the camera preset in use.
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

    public const string Eyesight_DefaultPresetName = "Default";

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
}
