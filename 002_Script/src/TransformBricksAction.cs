using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records moving or turning parts: the transforms at the start, and those UpdateToTransform takes
/// after each step, so one entry covers a run of key presses.
/// </summary>
public class TransformBricksAction : UndoAction
{
    private readonly Dictionary<LDrawPart, Matrix4x4> originalTransforms = new Dictionary<LDrawPart, Matrix4x4>();
    private readonly Dictionary<LDrawPart, Matrix4x4> newTransforms = new Dictionary<LDrawPart, Matrix4x4>();

    public TransformBricksAction(List<LDrawPart> parts)
    {
        foreach (LDrawPart part in parts)
        {
            originalTransforms[part] = part.TransformMatrix;
            newTransforms[part] = part.TransformMatrix;
        }
    }

    public void UpdateToTransform(List<LDrawPart> parts)
    {
        foreach (LDrawPart part in parts)
        {
            if (originalTransforms.ContainsKey(part))
            {
                newTransforms[part] = part.TransformMatrix;
            }
        }
    }

    public override void undo()
    {
        setEditingPart();
        foreach (var pair in originalTransforms)
        {
            pair.Key.TransformMatrix = pair.Value;
        }
    }

    public override void redo()
    {
        setEditingPart();
        foreach (var pair in newTransforms)
        {
            pair.Key.TransformMatrix = pair.Value;
        }
    }
}
