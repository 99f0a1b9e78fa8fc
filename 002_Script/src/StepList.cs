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

    public void MoveCurrentStep(int offset)
    {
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
