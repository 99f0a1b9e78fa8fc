/*
 * Undoable lock change for selectables. Each item's IsLocked is remembered at construction,
 * restored item by item on undo, and overwritten with the single given value on redo.
 */
using System.Collections.Generic;

namespace Script.UndoRedo.Selectables
{
    public class ChangeSelectableLockedAction : ChangeValueUndoAction<ISelectable, bool>
    {
        public ChangeSelectableLockedAction(IEnumerable<ISelectable> selectables, bool locked)
            : base(selectables, locked)
        {
        }

        protected override bool GetValue(ISelectable item)
        {
            return item.IsLocked;
        }

        protected override void SetValue(ISelectable item, bool value)
        {
            item.IsLocked = value;
        }
    }
}
