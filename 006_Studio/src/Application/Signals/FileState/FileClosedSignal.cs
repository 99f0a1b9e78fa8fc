namespace Studio.Application.Signals.FileState
{
    /// <summary>
    /// Fired when one open file is closed.
    /// </summary>
    public class FileClosedSignal
    {
        public FileClosedSignal(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }
}
