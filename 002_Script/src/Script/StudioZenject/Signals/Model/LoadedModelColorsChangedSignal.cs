using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    /// <summary>
    /// The colour codes the main model uses changed.
    /// </summary>
    public class LoadedModelColorsChangedSignal
    {
        public LoadedModelColorsChangedSignal(List<int> colors)
        {
            Colors = colors;
        }

        public List<int> Colors { get; }
    }
}
