using System.Collections.Generic;

namespace Script.UndoRedo.Selectables
{
    public class ChangeSelectableHiddenAction : ChangeValueUndoAction<ISelectable, bool>
    {
        /// <summary>
        /// The parameter is named locked, but it is the hidden value that gets set.
        /// </summary>
        public ChangeSelectableHiddenAction(IEnumerable<ISelectable> selectables, bool locked)
            : base(selectables, locked)
        {
        }

        /// <summary>
        /// Reads the current hidden state so undo can restore it per item.
        /// </summary>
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
