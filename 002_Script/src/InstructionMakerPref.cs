/// <summary>
/// Settings of the instruction maker.
/// </summary>
public class InstructionMakerPref
{
    /// <summary>
    /// Whether a flip symbol is added to a step when the model's orientation changes.
    /// </summary>
    public bool IsAddFlipSymbolUponChangingOrientation { get; set; } = true;
}
