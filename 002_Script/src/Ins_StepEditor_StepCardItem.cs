using UnityEngine;

/// <summary>
/// A step's card in the step editor's step list. Moving a step by its card is in no file yet, so
/// it does nothing.
/// </summary>
public class Ins_StepEditor_StepCardItem : MonoBehaviour
{
    public static void HandleMoveStepTo(LDrawStep step, int index)
    {
    }
}
