using Script.UI_Script.Viewport;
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
    /// Moves the view's camera along its view direction until the model of the shown step fills the view, as the
    /// build mode's zoom to fit.
    /// </summary>
    public void zoomToFit()
    {
        StudioViewport.zoomToFit(ViewportCameraRig.RaycastCamera, Ins_StepEditor.Current.CurrentStep.ParentModel);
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
