/// <summary>
/// The instruction's data for one serialized step; its parts come with the instruction maker.
/// </summary>
public class Ins_StepItemData
{
}
