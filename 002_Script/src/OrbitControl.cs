using UnityEngine;

/// <summary>
/// The viewport camera's orbit around the model. ZoomScale is 1 at the start and grows as the
/// camera zooms in.
/// </summary>
public class OrbitControl : MonoBehaviour
{
    public float ZoomScale { get; set; } = 1f;
}
