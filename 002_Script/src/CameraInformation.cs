using UnityEngine;

/// <summary>
/// Where the viewport camera stands and how it sees, handed to exports that carry a camera.
/// </summary>
public class CameraInformation
{
    public Vector3 Position;

    public Quaternion Rotation = Quaternion.identity;

    /// <summary>
    /// Vertical field of view in degrees, for a perspective camera.
    /// </summary>
    public float FieldOfView = 30f;

    public bool IsOrthographic;

    /// <summary>
    /// Half the visible height, for an orthographic camera.
    /// </summary>
    public float OrthographicSize = 100f;
}
