/*
 * Declares tooltip data with a single read-only flag about stopping click propagation.
 */
namespace Studio.UI.Handler
{
    public interface ITooltipData
    {
        bool StopClickPropagation { get; }
    }
}
