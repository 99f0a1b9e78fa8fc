namespace Studio.Application.Signals
{
    /// <summary>
    /// Fired when the home screen opens.
    /// </summary>
    public class HomeScreenOpenSignal
    {
    }
}
