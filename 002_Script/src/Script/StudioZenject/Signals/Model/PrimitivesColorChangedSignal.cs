using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    /// <summary>
    /// Primitives of a step were given another colour.
    /// </summary>
    public class PrimitivesColorChangedSignal : ItemsChangedBaseSignal<LDrawPrimitive>
    {
        public PrimitivesColorChangedSignal(LDrawStep step, IReadOnlyCollection<LDrawPrimitive> items) : base(step, items)
        {
        }
    }
}
