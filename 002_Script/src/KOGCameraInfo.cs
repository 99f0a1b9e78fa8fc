using UnityEngine;

/// <summary>
/// The view a photo-real render is taken from, read from a viewport's camera when it is made.
/// </summary>
public class KOGCameraInfo
{
    public Vector3 Position;

    public Quaternion Rotation;

    /// <summary>
    /// The vertical field of view, in degrees.
    /// </summary>
    public float FieldOfView;

    public KOGCameraInfo(Camera camera)
    {
        Position = camera.transform.position;
        Rotation = camera.transform.rotation;
        FieldOfView = camera.fieldOfView;
    }
}
