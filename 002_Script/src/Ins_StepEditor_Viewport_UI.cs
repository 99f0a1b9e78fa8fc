using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The buttons over the step editor's 3D view.
/// </summary>
public class Ins_StepEditor_Viewport_UI : MonoBehaviour
{
    public static void MoveSelectingBrickToPrevStep(bool isAlt)
    {
        MoveSelectingBrickBy(-1);
    }

    public static void MoveSelectingBrickToNextStep(bool isAlt)
    {
        MoveSelectingBrickBy(1);
    }

    /// <summary>
    /// Moves the selected parts into the step before or after the shown one (none before the first or after the
    /// last), as one undoable action.
    /// </summary>
    private static void MoveSelectingBrickBy(int offset)
    {
        var steps = Ins_StepEditor.Current.CurrentStep.ParentModel.Steps;
        var index = steps.IndexOf(Ins_StepEditor.Current.CurrentStep) + offset;
        var parts = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        if (index < 0 || index >= steps.Count || parts.Count == 0)
        {
            return;
        }
        var action = new UpdateStepInfoAction(steps[index], parts);
        BLStudioWrapper.Instance.updateStepInfo(steps[index], parts, true);
        UndoRedoManager.Instance.addAction(action);
    }
}
