using UnityEngine;

/// <summary>
/// The step editor of the instruction maker; Current is set while it is open.
/// </summary>
public class Ins_StepEditor : MonoBehaviour
{
    public static Ins_StepEditor Current { get; private set; }

    /// <summary>
    /// The step shown and edited: the open model's first step when the editor opens.
    /// </summary>
    public LDrawStep CurrentStep { get; set; }

    /// <summary>
    /// After a change to the shown step: the open file has unsaved changes.
    /// </summary>
    public void NotifyCurrentStepModified()
    {
        if (BLStudio.Instance?.LoadedFile != null)
        {
            BLStudio.Instance.LoadedFile.IsModified = true;
        }
    }

    private void Awake()
    {
        Current = this;
        CurrentStep = BLStudio.Instance.LoadedFile.MainModel.Steps[0];
    }

    private void OnDestroy()
    {
        if (Current == this)
        {
            Current = null;
        }
    }
}
