using UnityEngine;

/// <summary>
/// One POV-Ray render: the image to write (path, format, size) and the scene's quality, light and floor.
/// </summary>
public class PovConfig
{
    public enum RenderQualityT
    {
        Draft,
        Normal,
        High
    }

    /// <summary>
    /// Where the lights stand around the model.
    /// </summary>
    public enum LightPositionT
    {
        Default,
        Top,
        Side
    }

    public string filePath;

    /// <summary>
    /// The image's file extension without the dot, as RenderPref.ImageExtension gives it.
    /// </summary>
    public string ImageFormat;

    public int ImageWidth;

    public int ImageHeight;

    public RenderQualityT RenderQuality;

    public LightPositionT LightPositionType;

    public Color m_floorColor;

    /// <summary>
    /// False to leave the floor out of the scene.
    /// </summary>
    public bool m_floor = true;

    /// <summary>
    /// The renderer the program hands a render to draws no scene, so the camera is not kept.
    /// </summary>
    public void SetCameraSetting(Camera camera, OrbitControl orbitControl)
    {
    }

    /// <summary>
    /// The parts' detail and the shadows, which only a scene drawn would use: not kept.
    /// </summary>
    public void SetDetails(bool isUseLgeo, bool isStudLogo, float shadowSoftness, int maxTraceLevel)
    {
    }
}
