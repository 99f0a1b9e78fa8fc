using UnityEngine;

/// <summary>
/// The step list of the build-mode scene; current is set while it is shown. Its step views are in no file of the first commit.
/// </summary>
public class StepList : MonoBehaviour
{
    public static StepList current { get; private set; }

    public void clearSelctingStepList()
    {
    }

    /// <summary>
    /// Moves the open model's current step, the one new parts go into (its LastStep), by offset steps; not before the
    /// first step or past the last.
    /// </summary>
    public void MoveCurrentStep(int offset)
    {
        var model = BLStudio.Instance.LoadedFile?.ActiveModel;
        if (model == null)
        {
            return;
        }
        var index = model.Steps.IndexOf(model.LastStep) + offset;
        if (index < 0 || index >= model.Steps.Count)
        {
            return;
        }
        model.LastStep = model.Steps[index];
    }

    private void Awake()
    {
        current = this;
    }

    private void OnDestroy()
    {
        if (current == this)
        {
            current = null;
        }
    }
}
