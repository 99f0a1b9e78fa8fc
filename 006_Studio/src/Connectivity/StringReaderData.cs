namespace Studio.Connectivity
{
    /// <summary>
    /// A text physics file, read from line StartIndex on.
    /// </summary>
    public class StringReaderData : PhysicsReaderData
    {
        public StringReaderData(int version, string[] lines, int startIndex)
            : base(version)
        {
            Lines = lines;
            StartIndex = startIndex;
        }

        public string[] Lines { get; }

        public int StartIndex { get; }
    }
}
