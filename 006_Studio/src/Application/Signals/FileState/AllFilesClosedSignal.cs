namespace Studio.Application.Signals.FileState
{
    /// <summary>
    /// Fired when the last open file is closed.
    /// </summary>
    public class AllFilesClosedSignal
    {
    }
}
