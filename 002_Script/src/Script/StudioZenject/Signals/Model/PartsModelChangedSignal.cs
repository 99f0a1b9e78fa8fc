using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    /// <summary>
    /// Parts whose model was replaced (linked to another sub-model or swapped).
    /// </summary>
    public class PartsModelChangedSignal : ItemsChangedBaseSignal<LDrawPart>
    {
        public PartsModelChangedSignal(LDrawStep step, IReadOnlyCollection<LDrawPart> items) : base(step, items)
        {
        }
    }
}
