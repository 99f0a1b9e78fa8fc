/// <summary>
/// Settings of the instruction maker.
/// </summary>
public class InstructionMakerPref
{
    /// <summary>
    /// Whether a flip symbol is added to a step when the model's orientation changes.
    /// </summary>
    public bool IsAddFlipSymbolUponChangingOrientation { get; set; } = true;

    private readonly System.Collections.Generic.Dictionary<string, Ins_CustomLayoutData> m_customLayouts = new System.Collections.Generic.Dictionary<string, Ins_CustomLayoutData>();

    /// <summary>
    /// The user's custom page layout of that id, or null.
    /// </summary>
    public Ins_CustomLayoutData GetCustomLayoutData(string id)
    {
        return id != null && m_customLayouts.TryGetValue(id, out var layout) ? layout : null;
    }
}
