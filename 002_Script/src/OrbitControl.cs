using UnityEngine;

/// <summary>
/// The viewport camera's orbit around the model. ZoomScale is 1 at the start and grows as the
/// camera zooms in.
/// </summary>
public class OrbitControl : MonoBehaviour
{
    public float ZoomScale { get; set; } = 1f;

    /// <summary>
    /// True while the camera looks at the model upside down, which turns the keys' up and down.
    /// </summary>
    public bool m_isInverted;

    /// <summary>
    /// Slides the camera across the view, by delta in screen pixels at zoom scale 1: the model
    /// moves with delta.
    /// </summary>
    public void pan(Vector2 delta)
    {
        transform.position -= (transform.right * delta.x + transform.up * delta.y) / ZoomScale;
    }

    /// <summary>
    /// Makes origin the point the camera looks at, sliding the camera across the view.
    /// </summary>
    public void setOrigin(Vector3 origin)
    {
        transform.position = origin - transform.forward * Vector3.Dot(origin - transform.position, transform.forward);
    }
}
