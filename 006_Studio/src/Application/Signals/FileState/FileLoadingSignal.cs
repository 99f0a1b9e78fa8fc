namespace Studio.Application.Signals.FileState
{
    /// <summary>
    /// Fired when a file starts to be read, before it becomes the loaded file.
    /// </summary>
    public class FileLoadingSignal
    {
    }
}
