namespace Studio.DataModel.Info
{
    /// <summary>
    /// Progress of a long job: ProgressValue of Total done, with a message.
    /// </summary>
    public class BasicProgressData
    {
        public int Total { get; }

        public int ProgressValue { get; }

        public string Text { get; }

        public BasicProgressData(int total, int progressValue, string text)
        {
            Total = total;
            ProgressValue = progressValue;
            Text = text;
        }
    }
}
