using UnityEngine;

/// <summary>
/// The step editor of the instruction maker; Current is set while it is open.
/// </summary>
public class Ins_StepEditor : MonoBehaviour
{
    public static Ins_StepEditor Current { get; private set; }

    private void Awake()
    {
        Current = this;
    }

    private void OnDestroy()
    {
        if (Current == this)
        {
            Current = null;
        }
    }
}
