using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sub-model being edited in place: the path of parts from the file's model down to it.
/// While one is edited, only its parts can be changed and they are placed through the combined
/// transform of the parts above them.
/// </summary>
public class SubModelEditingManager
{
    public delegate void VoidDelegate();

    private static SubModelEditingManager s_instance;

    public static SubModelEditingManager Instance => s_instance ??= new SubModelEditingManager();

    public VoidDelegate onEditingSubModelChanged;
    public VoidDelegate onPostEditingSubModelChanged;

    public List<LDrawPart> EditingPartHistoryList { get; } = new List<LDrawPart>();

    public LDrawPart EditingPart => EditingPartHistoryList.Count > 0 ? EditingPartHistoryList[EditingPartHistoryList.Count - 1] : null;

    public bool IsEditingPart => EditingPart != null;

    public bool IsEditingSubmodelOrAssembly => EditingPart != null || AssemblyManager.Instance.EditingPart != null;

    /// <summary>
    /// The transforms of the parts on the editing path, outermost first, multiplied together.
    /// </summary>
    public Matrix4x4 ParentCombinedTransformMatrix
    {
        get
        {
            var matrix = Matrix4x4.identity;
            foreach (var part in EditingPartHistoryList)
            {
                matrix = matrix * part.TransformMatrix;
            }
            return matrix;
        }
    }

    public List<LDrawPart> AllSubBricks => EditingPart != null ? EditingPart.AllSubBricks : new List<LDrawPart>();
}
