using UnityEngine;

/// <summary>
/// One POV-Ray render: the image to write (path, format, size), the camera, and the scene's quality, detail,
/// light and floor.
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

    public bool IsUseLgeo { get; private set; }

    public bool IsStudLogo { get; private set; }

    public float ShadowSoftness { get; private set; }

    public int MaxTraceLevel { get; private set; }

    public Vector3 CameraLocation { get; private set; }

    public Vector3 CameraLookAt { get; private set; }

    public Vector3 CameraSky { get; private set; }

    /// <summary>
    /// POV-Ray's camera angle: the horizontal field of view, in degrees, for the image's width and height.
    /// </summary>
    public float CameraAngle { get; private set; }

    /// <summary>
    /// Takes the camera's place, direction and field of view. The orbit control moves and turns the camera's own
    /// object, so what it set is read from the camera; set the image size first.
    /// </summary>
    public void SetCameraSetting(Camera camera, OrbitControl orbitControl)
    {
        Transform trs = camera.transform;
        CameraLocation = trs.position;
        CameraLookAt = trs.position + trs.forward;
        CameraSky = trs.up;
        float aspect = ImageHeight > 0 ? (float)ImageWidth / ImageHeight : 1f;
        double halfVertical = camera.fieldOfView * System.Math.PI / 360.0;
        CameraAngle = (float)(System.Math.Atan(System.Math.Tan(halfVertical) * aspect) * 360.0 / System.Math.PI);
    }

    public void SetDetails(bool isUseLgeo, bool isStudLogo, float shadowSoftness, int maxTraceLevel)
    {
        IsUseLgeo = isUseLgeo;
        IsStudLogo = isStudLogo;
        ShadowSoftness = shadowSoftness;
        MaxTraceLevel = maxTraceLevel;
    }
}
