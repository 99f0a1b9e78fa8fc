namespace Script.UndoRedo
{
    /// <summary>
    /// How a change is recorded: as a new undo action, or not at all (while an undo action replays it).
    /// </summary>
    public enum UndoType
    {
        None,
        NewAction,
    }
}
