using System.Collections.Generic;

/// <summary>
/// Base of the recorded edits: it remembers the path of sub-model parts being edited when the edit
/// was made, so undo and redo go back into that sub-model before they change anything.
/// </summary>
public abstract class UndoAction : IUndoAction
{
    private readonly List<LDrawPart> editingPath;

    protected UndoAction()
    {
        editingPath = new List<LDrawPart>(SubModelEditingManager.Instance.EditingPartHistoryList);
    }

    public abstract void undo();

    public abstract void redo();

    protected void setEditingPart()
    {
        SubModelEditingManager manager = SubModelEditingManager.Instance;
        if (manager.EditingPartHistoryList.Count == editingPath.Count && manager.EditingPart == (editingPath.Count > 0 ? editingPath[editingPath.Count - 1] : null))
        {
            return;
        }
        manager.onEditingSubModelChanged?.Invoke();
        manager.EditingPartHistoryList.Clear();
        manager.EditingPartHistoryList.AddRange(editingPath);
        manager.onPostEditingSubModelChanged?.Invoke();
    }
}
