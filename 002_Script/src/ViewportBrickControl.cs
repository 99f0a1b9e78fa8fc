using UnityEngine;

/// <summary>
/// The part handling of one 3D view: where the pointer last hit the model, and the end of a drag.
/// </summary>
public class ViewportBrickControl : MonoBehaviour
{
    public Vector3 LastHittedPos { get; set; }

    /// <summary>
    /// Ends the drag of the selection in this view.
    /// </summary>
    public void DragEndBrickAction(bool isForced)
    {
        SelectionManager.Instance.IsOnDraggingBrick = false;
        SelectionManager.Instance.DraggingBrick = null;
    }
}
