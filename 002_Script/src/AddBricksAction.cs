using System.Collections.Generic;
using PriviNex.PartUtils;

/// <summary>
/// Records parts added to the open model, each at its place, with the parts the same edit took out
/// (if any): the swap of each added part for none, played backwards.
/// </summary>
public class AddBricksAction : UndoAction
{
    private readonly OneToManyPartSwapUndo added;
    private readonly OneToManyPartSwapUndo removed;

    public AddBricksAction(List<LDrawPart> parts, OneToManyPartSwapUndo removed = null)
    {
        added = BLStudioWrapper.Placed(parts);
        this.removed = removed;
    }

    public override void undo()
    {
        added.redo();
        removed?.undo();
    }

    public override void redo()
    {
        removed?.redo();
        added.undo();
    }
}
