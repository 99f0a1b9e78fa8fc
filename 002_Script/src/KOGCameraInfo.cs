using UnityEngine;

/// <summary>
/// The view a photo-real render is taken from, read from a viewport's camera. The renderer the program hands a
/// render to draws no scene, so nothing of the camera is kept.
/// </summary>
public class KOGCameraInfo
{
    public KOGCameraInfo(Camera camera)
    {
    }
}
