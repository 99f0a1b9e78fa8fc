using UnityEngine;

/// <summary>
/// The buttons over the step editor's 3D view. Moving the selected parts to another step is in no
/// file yet, so it does nothing.
/// </summary>
public class Ins_StepEditor_Viewport_UI : MonoBehaviour
{
    public static void MoveSelectingBrickToPrevStep(bool isAlt)
    {
    }

    public static void MoveSelectingBrickToNextStep(bool isAlt)
    {
    }
}
