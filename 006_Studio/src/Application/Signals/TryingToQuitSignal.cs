namespace Studio.Application.Signals
{
    /// <summary>
    /// Fired when the program starts its exit routine.
    /// </summary>
    public class TryingToQuitSignal
    {
    }
}
