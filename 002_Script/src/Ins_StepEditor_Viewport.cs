using UnityEngine;

/// <summary>
/// The 3D view of the step editor of the instruction maker; Current is set while it is open.
/// </summary>
public class Ins_StepEditor_Viewport : MonoBehaviour
{
    public static Ins_StepEditor_Viewport Current { get; private set; }

    public ViewportCameraRig ViewportCameraRig;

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
