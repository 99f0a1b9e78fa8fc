using UnityEngine;

/// <summary>
/// The world the instruction maker renders parts and steps in for its pages. Current is set while
/// the instruction maker is open. Nothing is drawn: the place of a part in a picture is found by
/// projecting its bounds.
/// </summary>
public class Ins_RenderTextureWorldExtension : MonoBehaviour
{
    public static Ins_RenderTextureWorldExtension Current { get; private set; }

    /// <summary>
    /// Where the part lies in a picture taken with the camera: the model turned by the camera's
    /// rotation (radians), seen straight on with an orthographic size (half the picture's height) of
    /// orthographicScale around targetPos. The rect is in picture heights, times scale.
    /// </summary>
    public Rect GetScreenRectForPart(LDrawPart part, CameraControlInfo cameraControlInfo, int scale)
    {
        Bounds bounds = part.Model.Bounds;
        Quaternion rotation = Quaternion.Euler(cameraControlInfo.rotationForModel_x * Mathf.Rad2Deg,
            cameraControlInfo.rotationForModel_y * Mathf.Rad2Deg, cameraControlInfo.rotationForModel_z * Mathf.Rad2Deg);
        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);
        for (int i = 0; i < 8; i++)
        {
            Vector3 corner = new Vector3((i & 1) == 0 ? bounds.min.x : bounds.max.x,
                (i & 2) == 0 ? bounds.min.y : bounds.max.y, (i & 4) == 0 ? bounds.min.z : bounds.max.z);
            Vector3 seen = rotation * (corner - cameraControlInfo.targetPos);
            min = new Vector2(Mathf.Min(min.x, seen.x), Mathf.Min(min.y, seen.y));
            max = new Vector2(Mathf.Max(max.x, seen.x), Mathf.Max(max.y, seen.y));
        }

        float height = 2f * cameraControlInfo.orthographicScale;
        return new Rect(min / height * scale + new Vector2(0.5f, 0.5f), (max - min) / height * scale);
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
