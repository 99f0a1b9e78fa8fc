/*
 * Generic undo step that records each item's value when it is constructed, then switches the items
 * between that record and one shared target value. Subclasses supply the getter and the setter.
 * Constructing only records values; it does not apply the target.
 */
using System.Collections.Generic;
using System.Linq;

namespace Script.UndoRedo
{
    /// <summary>
    /// Undo action to change any item's value in a generic way.
    /// </summary>
    /// <typeparam name="TItem">Item type</typeparam>
    /// <typeparam name="TValue">Item's value type</typeparam>
    public abstract class ChangeValueUndoAction<TItem, TValue> : UndoAction
    {
        protected readonly Dictionary<TItem, TValue> InitialValues;
        protected readonly TValue ValueToSet;

        protected abstract TValue GetValue(TItem item);
        protected abstract void SetValue(TItem item, TValue value);

        protected ChangeValueUndoAction(IEnumerable<TItem> items, TValue valueToSet)
        {
            ValueToSet = valueToSet;
            // GetValue runs inside the base constructor, before any subclass constructor body, so
            // overrides must not rely on subclass fields. Duplicate items make ToDictionary throw
            // ArgumentException.
            InitialValues = items.ToDictionary(i => i, GetValue);
        }

        public override void undo()
        {
            foreach (var pair in InitialValues)
            {
                SetValue(pair.Key, pair.Value);
            }
        }

        public override void redo()
        {
            foreach (var pair in InitialValues)
            {
                SetValue(pair.Key, ValueToSet);
            }
        }
    }
}
