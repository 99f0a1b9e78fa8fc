/// <summary>
/// Settings of a render: a still or an animation that may show the model being built.
/// </summary>
public class KOGRendererConfig
{
    /// <summary>
    /// The order in which an animation adds the parts.
    /// </summary>
    public enum BuildingSeqType
    {
        ByStep,
        ByPart
    }

    public bool IsAnim;

    public bool Anim_IsShowBuildingSeq;

    public BuildingSeqType Anim_BuildingSeqType;

    public bool IsUsingLegoLogoOnStud;
}
