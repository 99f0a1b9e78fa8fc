using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records a move of the active flexible part's control points as one undo entry: the transforms
/// of the part's segments when BeginTransforming is called, and those at EndTransforming.
/// </summary>
public class FlexibleBrickUndoHandler
{
    private readonly FlexibleBrickManager manager;
    private TransformBricksAction action;
    private List<LDrawPart> segments;

    public FlexibleBrickUndoHandler(FlexibleBrickManager manager)
    {
        this.manager = manager;
    }

    public void BeginTransforming()
    {
        LDrawPart part = manager.ActiveFlexibleBrick;
        segments = new List<LDrawPart>();
        if (part?.Model != null)
        {
            foreach (LDrawStep step in part.Model.Steps)
            {
                foreach (LDrawPrimitive primitive in step.SubPrimitives)
                {
                    if (primitive is LDrawPart segment)
                    {
                        segments.Add(segment);
                    }
                }
            }
        }
        action = new TransformBricksAction(segments);
    }

    public void EndTransforming()
    {
        if (action == null)
        {
            return;
        }
        action.UpdateToTransform(segments);
        UndoRedoManager.Instance.addAction(action);
        action = null;
    }
}
