/*
 * Undoable rename. Each item's CustomName is captured when the step is built and restored on undo,
 * and redo gives every item the same new name.
 */
using System.Collections.Generic;

namespace Script.UndoRedo.Selectables
{
    public class RenameRenameableAction : ChangeValueUndoAction<IRenameable, string>
    {
        public RenameRenameableAction(IEnumerable<IRenameable> items, string valueToSet) : base(items, valueToSet)
        {
        }

        protected override string GetValue(IRenameable item)
        {
            return item.CustomName;
        }

        protected override void SetValue(IRenameable item, string value)
        {
            item.CustomName = value;
        }
    }
}
