using System.Linq;

/// <summary>
/// Edits of flexible parts (hoses, chains) bent through their control points.
/// </summary>
public class FlexibleBrickManager
{
    private static FlexibleBrickManager s_Instance;

    public static FlexibleBrickManager Instance => s_Instance ??= new FlexibleBrickManager();

    /// <summary>
    /// The flexible part being bent, or null.
    /// </summary>
    public LDrawPart ActiveFlexibleBrick { get; private set; }

    /// <summary>
    /// The mass of the active part's model being dragged, or null.
    /// </summary>
    public Script.FlexiblePartManipulator.Mass DraggingMass { get; set; }

    /// <summary>
    /// True while the dragged mass is an end of the part, which moves with the drag as a whole.
    /// </summary>
    public bool IsDraggingMassAEndNode => DraggingMass != null && DraggingMass.IsFixed;

    /// <summary>
    /// Raised when a part starts being bent, and when bending ends.
    /// </summary>
    public event System.Action onActivate;

    public event System.Action onDeactivate;

    private FlexibleBrickUndoHandler _flexibleBrickUndoHandler;

    public FlexibleBrickUndoHandler FlexibleBrickUndoHandler => _flexibleBrickUndoHandler ??= new FlexibleBrickUndoHandler(this);

    /// <summary>
    /// True when the segment is the first or last of the active part's model.
    /// </summary>
    public bool IsEndNode(LDrawPart segment)
    {
        var segments = ActiveSegments();
        return segment != null && segments.Count > 0 && (segments[0] == segment || segments[segments.Count - 1] == segment);
    }

    /// <summary>
    /// Finds a selected end segment of the active part; segment is the one found.
    /// </summary>
    public bool IsEndSubPartSelected(out LDrawPart segment)
    {
        segment = ActiveSegments().FirstOrDefault(s => s.IsSelected && IsEndNode(s));
        return segment != null;
    }

    /// <summary>
    /// The mass standing for the segment: at its position, fixed for an end segment.
    /// </summary>
    public Script.FlexiblePartManipulator.Mass GetMass(LDrawPart segment)
    {
        return new Script.FlexiblePartManipulator.Mass(1f, segment.Position, IsEndNode(segment));
    }

    /// <summary>
    /// Locks the selected control points (segments) of the part being bent, or unlocks them when all
    /// are locked; its model keeps them by index, as the file's FlexibleBrickLockedControlPoint line.
    /// </summary>
    public void LockOrUnlockFlexiblePartControlPoints()
    {
        var segments = ActiveSegments();
        var selected = Enumerable.Range(0, segments.Count).Where(i => segments[i].IsSelected).ToList();
        if (selected.Count == 0)
        {
            return;
        }
        var locked = ActiveFlexibleBrick.Model.LockedControlPointIndexSet;
        if (selected.All(locked.Contains))
        {
            locked.ExceptWith(selected);
        }
        else
        {
            locked.UnionWith(selected);
        }
    }

    public void UnlockAllFlexiblePartControlPoints()
    {
        ActiveFlexibleBrick?.Model?.LockedControlPointIndexSet.Clear();
    }

    private System.Collections.Generic.List<LDrawPart> ActiveSegments()
    {
        var segments = new System.Collections.Generic.List<LDrawPart>();
        if (ActiveFlexibleBrick?.Model == null)
        {
            return segments;
        }
        foreach (LDrawStep step in ActiveFlexibleBrick.Model.Steps)
        {
            segments.AddRange(step.SubPrimitives.OfType<LDrawPart>());
        }
        return segments;
    }

    public void ActivateFlexibleBrick(LDrawPart part)
    {
        ActiveFlexibleBrick = part;
        DraggingMass = null;
        onActivate?.Invoke();
    }

    public void DeactivateFlexibleBrick()
    {
        ActiveFlexibleBrick = null;
        DraggingMass = null;
        onDeactivate?.Invoke();
    }

    /// <summary>
    /// The active part's control-point connections at the dragged mass (within one LDraw unit of it).
    /// </summary>
    public System.Collections.Generic.List<Studio.Connectivity.IConnectivity> GetConnectivityListForDraggingMass()
    {
        var list = new System.Collections.Generic.List<Studio.Connectivity.IConnectivity>();
        var conns = ActiveFlexibleBrick?.Model?.ControlPointConnForFlexiblePart;
        if (conns == null || DraggingMass == null)
        {
            return list;
        }
        foreach (var conn in conns)
        {
            if (((UnityEngine.Vector3)conn.TransformMatrix.GetColumn(3) - DraggingMass.Pos).magnitude < 1f)
            {
                list.Add(conn);
            }
        }
        return list;
    }

    /// <summary>
    /// A bent part is a generated sub-model whose segments carry the connections; the part reads
    /// them from the segments after this call, so each segment's cached list is dropped here and
    /// rebuilt for the current bend.
    /// </summary>
    public void generateConnectivityForFlexibleBrick(LDrawPart part)
    {
        foreach (LDrawStep step in part.Model.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart segment && segment.Model != null)
                {
                    segment.ConnectivityList = null;
                }
            }
        }
    }
}
