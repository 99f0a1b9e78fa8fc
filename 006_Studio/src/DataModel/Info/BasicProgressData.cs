namespace Studio.DataModel.Info
{
    /// <summary>
    /// Progress of a long job: ProgressValue of Total done, with a message.
    /// </summary>
    public class BasicProgressData
    {
        public int Total { get; set; }

        public int ProgressValue { get; set; }

        public string Text { get; set; }

        public BasicProgressData(int total, int progressValue, string text = null)
        {
            Total = total;
            ProgressValue = progressValue;
            Text = text;
        }
    }
}
