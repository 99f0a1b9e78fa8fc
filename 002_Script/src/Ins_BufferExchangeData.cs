/// <summary>
/// A part a step swaps for another look in its picture; it is found again by the part's key after
/// the steps are rebuilt.
/// </summary>
public class Ins_BufferExchangeData
{
    public string TargetPartKey { get; set; }

    public Ins_StepItemData CachedParentStepItemData { get; set; }

    public LDrawPart CachedTargetPart { get; set; }
}
