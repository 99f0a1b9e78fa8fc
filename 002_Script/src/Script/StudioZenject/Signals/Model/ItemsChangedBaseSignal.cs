using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    /// <summary>
    /// Items of a step that were changed together.
    /// </summary>
    public abstract class ItemsChangedBaseSignal<T>
    {
        protected ItemsChangedBaseSignal(LDrawStep step, IReadOnlyCollection<T> items)
        {
            Step = step;
            Items = items;
        }

        public LDrawStep Step { get; }

        public IReadOnlyCollection<T> Items { get; }
    }
}
