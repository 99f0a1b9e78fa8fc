using UnityEngine;

/// <summary>
/// The cameras of one 3D view: the orbit control that moves them and the camera rays are cast from.
/// </summary>
public class ViewportCameraRig : MonoBehaviour
{
    public OrbitControl OrbitControl;

    public Camera RaycastCamera;
}
