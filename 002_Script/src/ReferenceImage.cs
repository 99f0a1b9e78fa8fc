using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// An image placed in the scene beside the model as a guide. A file keeps its images' settings in
/// referenceImages.json and the image bytes in its ReferenceImages folder.
/// </summary>
public class ReferenceImage : ISelectable, IRenameable
{
    public string ImageName { get; set; }

    [JsonIgnore]
    public byte[] TextureData { get; set; }

    public bool IsOverlay { get; set; }

    public float Opacity { get; set; } = 1f;

    public Vector3 Position { get; set; }

    public Quaternion Rotation { get; set; } = Quaternion.identity;

    public Vector3 Scale { get; set; } = Vector3.one;

    public bool IsHidden { get; set; }

    public bool IsLocked { get; set; }

    public string CustomName { get; set; }
}
