using UnityEngine;

/// <summary>
/// The 3D view of the step editor of the instruction maker; Current is set while it is open.
/// </summary>
public class Ins_StepEditor_Viewport : MonoBehaviour
{
    public static Ins_StepEditor_Viewport Current { get; private set; }

    public ViewportCameraRig ViewportCameraRig;

    public ViewportBrickControl ViewportBrickControl;

    /// <summary>
    /// The camera is not modelled: as the build mode's zoom to fit, this does nothing.
    /// </summary>
    public void zoomToFit()
    {
    }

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
