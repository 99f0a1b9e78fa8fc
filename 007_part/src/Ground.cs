using UnityEngine;

/// <summary>
/// The ground under the model: a part dragged over it rests at GroundYForDraggingBrick.
/// </summary>
public class Ground : MonoBehaviour
{
    public static float GroundYForDraggingBrick { get; set; }
}
