/*
 * Changes IsHidden for selectables through the shared value-change base. Each item's original flag
 * is captured at construction, and redo applies the one given flag.
 */
using System.Collections.Generic;

namespace Script.UndoRedo.Selectables
{
    public class ChangeSelectableHiddenAction : ChangeValueUndoAction<ISelectable, bool>
    {
        public ChangeSelectableHiddenAction(IEnumerable<ISelectable> selectables, bool hidden)
            : base(selectables, hidden)
        {
        }

        protected override bool GetValue(ISelectable item)
        {
            return item.IsHidden;
        }

        protected override void SetValue(ISelectable item, bool value)
        {
            item.IsHidden = value;
        }
    }
}
