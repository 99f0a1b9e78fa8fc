namespace Studio.Application.Signals
{
    /// <summary>
    /// Fired once when the start-up sequence begins.
    /// </summary>
    public class ApplicationStartSignal
    {
    }
}
