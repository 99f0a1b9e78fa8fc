/// <summary>
/// One recorded edit that UndoRedoManager can take back and apply again.
/// </summary>
public interface IUndoAction
{
    void undo();

    void redo();
}
