using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    /// <summary>
    /// Primitives of a step were added.
    /// </summary>
    public class PrimitivesAddedSignal : ItemsChangedBaseSignal<LDrawPrimitive>
    {
        public PrimitivesAddedSignal(LDrawStep step, IReadOnlyCollection<LDrawPrimitive> items) : base(step, items)
        {
        }
    }
}
