using UnityEngine;

/// <summary>
/// A part dragged from a palette into the 3D view; draggingDragDropBrick is the one being dragged
/// now, or null. The palette items it starts from are in no file of the first commit.
/// </summary>
public class DragDropBrick : MonoBehaviour
{
    public static DragDropBrick draggingDragDropBrick;

    /// <summary>
    /// The turn given to the next part placed by the same drag.
    /// </summary>
    public Matrix4x4 RepeatRotationMatrix { get; set; } = Matrix4x4.identity;

    /// <summary>
    /// The palette item the drag places, or null.
    /// </summary>
    public BucketItem BucketItem { get; set; }

    public void handleCancel()
    {
        if (draggingDragDropBrick == this)
        {
            draggingDragDropBrick = null;
        }
    }

    public void HandlePlaceBrick(GameObject target, bool isForced)
    {
        if (draggingDragDropBrick == this)
        {
            draggingDragDropBrick = null;
        }
    }
}
