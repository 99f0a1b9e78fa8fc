using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    /// <summary>
    /// Primitives of a step were removed.
    /// </summary>
    public class PrimitivesRemovedSignal : ItemsChangedBaseSignal<LDrawPrimitive>
    {
        public PrimitivesRemovedSignal(LDrawStep step, IReadOnlyCollection<LDrawPrimitive> items) : base(step, items)
        {
        }
    }
}
