namespace Studio.Application.Signals.FileState
{
    /// <summary>
    /// Progress of reading a file: what is being done, and how far of how much.
    /// </summary>
    public class FileLoadingProgressChangedSignal
    {
        public FileLoadingProgressChangedSignal(string text, int progress, int total)
        {
            Text = text;
            Progress = progress;
            Total = total;
        }

        public string Text { get; }

        public int Progress { get; }

        public int Total { get; }
    }
}
