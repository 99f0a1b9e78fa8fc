/// <summary>
/// One step of the instruction, in the order the instruction shows the model's steps (sub-model
/// steps in place); its parts come with the instruction maker.
/// </summary>
public class Ins_SerializedLDrawStep
{
}
