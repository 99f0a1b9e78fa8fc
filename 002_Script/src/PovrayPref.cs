/// <summary>
/// The POV-Ray render settings of the preferences: quality, parts' detail, shadows, lights and floor.
/// </summary>
public class PovrayPref
{
    public PovConfig.RenderQualityT RenderQuality { get; set; } = PovConfig.RenderQualityT.Normal;

    /// <summary>
    /// True to use the LGEO library's detailed parts where it has them.
    /// </summary>
    public bool IsUseLgeo { get; set; }

    public bool IsStudLogo { get; set; }

    /// <summary>
    /// 0 gives hard shadows; larger values soften them.
    /// </summary>
    public float ShadowSoftness { get; set; } = 0.5f;

    public int MaxTraceLevel { get; set; } = 10;

    public PovConfig.LightPositionT LightPositionType { get; set; } = PovConfig.LightPositionT.Default;

    /// <summary>
    /// True for a see-through floor, which only a PNG image can keep.
    /// </summary>
    public bool IsFloorTrans { get; set; }
}
