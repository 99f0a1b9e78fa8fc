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
