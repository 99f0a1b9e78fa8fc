using UnityEngine;

/// <summary>
/// A step's card in the step editor's step list.
/// </summary>
public class Ins_StepEditor_StepCardItem : MonoBehaviour
{
    /// <summary>
    /// Puts the step at index in its model's steps (past the end: last); the file is modified. Before the first
    /// step it stays. No undo action of the first commit records a step's move.
    /// </summary>
    public static void HandleMoveStepTo(LDrawStep step, int index)
    {
        var model = step.ParentModel;
        if (index < 0 || model.Steps.IndexOf(step) == Mathf.Min(index, model.Steps.Count - 1))
        {
            return;
        }
        model.removeStep(step);
        model.insertStep(index, step);
        model.notifyModified();
        Ins_StepEditor.Current.NotifyCurrentStepModified();
    }
}
