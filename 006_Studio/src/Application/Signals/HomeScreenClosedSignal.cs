namespace Studio.Application.Signals
{
    /// <summary>
    /// Fired when the home screen has closed.
    /// </summary>
    public class HomeScreenClosedSignal
    {
    }
}
