using UnityEngine;

namespace Script.StudioZenject.Signals.Model
{
    /// <summary>
    /// The bounds of the parts in the scene so far, while a model loads.
    /// </summary>
    public class ModelBoundsUpdatedSignal
    {
        public ModelBoundsUpdatedSignal(Bounds bounds)
        {
            Bounds = bounds;
        }

        public Bounds Bounds { get; }
    }
}
