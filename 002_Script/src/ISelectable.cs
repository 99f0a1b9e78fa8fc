using UnityEngine;

/// <summary>
/// Something other than a part that the user can select, move, hide and lock in the scene.
/// </summary>
public interface ISelectable
{
    Vector3 Position { get; set; }

    Quaternion Rotation { get; set; }

    Vector3 Scale { get; set; }

    bool IsHidden { get; set; }

    bool IsLocked { get; set; }
}
