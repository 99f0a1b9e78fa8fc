using UnityEngine;

/// <summary>
/// The camera a step is pictured from: the model's rotation, the point looked at and the zoom.
/// </summary>
public class CameraControlInfo
{
    public float rotationForModel_x;
    public float rotationForModel_y;
    public float rotationForModel_z;
    public Vector3 targetPos;
    public float zoomDistance;
    public float orthographicScale;

    public CameraControlInfo()
    {
    }

    public CameraControlInfo(CameraControlInfo other)
    {
        rotationForModel_x = other.rotationForModel_x;
        rotationForModel_y = other.rotationForModel_y;
        rotationForModel_z = other.rotationForModel_z;
        targetPos = other.targetPos;
        zoomDistance = other.zoomDistance;
        orthographicScale = other.orthographicScale;
    }
}
