namespace Studio.Application.Signals.FileState
{
    /// <summary>
    /// Fired when every part of the loaded file's active model is in the scene.
    /// </summary>
    public class FileFullyLoadedSignal
    {
    }
}
