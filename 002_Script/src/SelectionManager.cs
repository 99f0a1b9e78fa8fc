using System.Collections.Generic;
using System.Linq;
using Script.Supports;
using UnityEngine;

/// <summary>
/// The selected parts, the part under the pointer and the state of a drag. A part knows whether
/// it is selected; clearing the selection first tells listeners, who may still read the list.
/// </summary>
public class SelectionManager
{
    public delegate void VoidDelegate();

    public delegate void LDrawPartDelegate(LDrawPart part);

    private static SelectionManager s_instance;

    public static SelectionManager Instance => s_instance ??= new SelectionManager();

    public static List<EventDelegate> onChangeDraggingState = new List<EventDelegate>();

    public VoidDelegate onPrepareClear;
    public LDrawPartDelegate onRemoved;

    /// <summary>
    /// Run after the selection changed.
    /// </summary>
    public List<EventDelegate> onChanged = new List<EventDelegate>();

    private bool _isOnDraggingBrick;

    public List<LDrawPart> SelectingList { get; } = new List<LDrawPart>();

    /// <summary>
    /// The selection in the order the parts stand in their steps.
    /// </summary>
    public List<LDrawPart> SortedSelectingList =>
        SelectingList.OrderBy(p => p.ParentStep?.Index ?? 0).ThenBy(p => p.ParentStep?.SubPrimitives.IndexOf(p) ?? 0).ToList();

    public int SelectingCount => SelectingList.Count;

    public LDrawPart HeaderBrick => SelectingList.Count > 0 ? SelectingList[0] : null;

    public PointingBrickInfo PointingBrickInfo { get; set; }

    public Vector3 PointingPosInWorld { get; set; }

    public Vector3 StartHitPosInWorld { get; set; }

    public LDrawPart DraggingBrick { get; set; }

    public Dictionary<LDrawPart, Matrix4x4> DraggingTransformMap { get; } = new Dictionary<LDrawPart, Matrix4x4>();

    public Dictionary<LDrawPart, Matrix4x4> InitialTransformMap { get; } = new Dictionary<LDrawPart, Matrix4x4>();

    public bool IsOnDraggingBrickByPaste { get; set; }

    /// <summary>
    /// The selected things other than parts.
    /// </summary>
    public List<ISelectable> SelectingListSelectables { get; } = new List<ISelectable>();

    /// <summary>
    /// The selected segment of a flexible part being bent, or null.
    /// </summary>
    public LDrawPart SelectingSubBrick { get; set; }

    public ISelectable DraggingSelectable { get; set; }

    public Vector3 StartBrickPosInWorld { get; set; }

    /// <summary>
    /// The mean of the selected parts' positions, in the edited model's space.
    /// </summary>
    public Vector3 CenterOfSelectingList => CenterOf(SelectingList.Select(p => p.Position));

    public Vector3 CenterOfSelectingListSelectables => CenterOf(SelectingListSelectables.Select(s => s.Position));

    /// <summary>
    /// Takes the selected parts' transforms as those the drag starts from.
    /// </summary>
    public void updateDraggingTransform()
    {
        DraggingTransformMap.Clear();
        foreach (var part in SelectingList)
        {
            DraggingTransformMap[part] = part.TransformMatrix;
        }
    }

    private static Vector3 CenterOf(IEnumerable<Vector3> positions)
    {
        var list = positions.ToList();
        if (list.Count == 0)
            return Vector3.zero;
        var sum = Vector3.zero;
        foreach (var position in list)
        {
            sum += position;
        }
        return sum / list.Count;
    }

    public bool IsOnDraggingBrick
    {
        get => _isOnDraggingBrick;
        set
        {
            if (_isOnDraggingBrick == value)
                return;
            _isOnDraggingBrick = value;
            EventDelegate.Execute(onChangeDraggingState);
        }
    }

    public void addToSelection(IEnumerable<LDrawPart> parts)
    {
        foreach (var part in parts)
        {
            if (part.IsSelected)
                continue;
            SelectingList.Add(part);
            part.IsSelected = true;
        }
        EventDelegate.Execute(onChanged);
    }

    public void removeFromSelection(LDrawPart part)
    {
        if (!SelectingList.Remove(part))
            return;
        part.IsSelected = false;
        onRemoved?.Invoke(part);
        EventDelegate.Execute(onChanged);
    }

    /// <summary>
    /// Adds one part. No selection history is kept, so an undoable change acts as any other.
    /// </summary>
    public void addToSelection(LDrawPart part, bool isUndoable)
    {
        addToSelection(new[] { part });
    }

    public void removeFromSelection(LDrawPart part, bool isUndoable)
    {
        removeFromSelection(part);
    }

    /// <summary>
    /// The box around the selected parts, in the edited model's space; an empty box at the origin
    /// when nothing is selected.
    /// </summary>
    public Bounds getBoundsOfSelectingBricks()
    {
        if (SelectingList.Count == 0)
            return new Bounds();
        var bounds = new Bounds(SelectingList[0].getLeftTopNearCorner(), Vector3.zero);
        foreach (var part in SelectingList)
        {
            bounds.Encapsulate(part.getLeftTopNearCorner());
            bounds.Encapsulate(part.getRightBottomFarCorner());
        }
        return bounds;
    }

    public void clearSelection()
    {
        if (SelectingList.Count == 0)
            return;
        onPrepareClear?.Invoke();
        foreach (var part in SelectingList)
        {
            part.IsSelected = false;
        }
        SelectingList.Clear();
        EventDelegate.Execute(onChanged);
    }
}
