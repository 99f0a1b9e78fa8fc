/// <summary>
/// Slot counts of the page layouts.
/// </summary>
public static class Ins_PageDesign_TemplateTExtensions
{
    /// <summary>
    /// A custom layout holds as many slots as its layout data names (one when it is unknown).
    /// </summary>
    public static int NumSubItems(this Ins_PageDesign_TemplateT template, string customLayoutId)
    {
        switch (template)
        {
            case Ins_PageDesign_TemplateT.OneByOne:
                return 1;
            case Ins_PageDesign_TemplateT.OneByTwo:
            case Ins_PageDesign_TemplateT.TwoByOne:
                return 2;
            case Ins_PageDesign_TemplateT.TwoByTwo:
                return 4;
            case Ins_PageDesign_TemplateT.TwoByThree:
            case Ins_PageDesign_TemplateT.ThreeByTwo:
                return 6;
            case Ins_PageDesign_TemplateT.ThreeByThree:
                return 9;
            default:
                Ins_CustomLayoutData layout = customLayoutId == null ? null : Preferences.Instance?.InstructionMakerPref.GetCustomLayoutData(customLayoutId);
                return layout != null && layout.NumSlots > 0 ? layout.NumSlots : 1;
        }
    }
}
