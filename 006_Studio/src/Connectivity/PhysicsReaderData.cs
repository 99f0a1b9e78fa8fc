namespace Studio.Connectivity
{
    /// <summary>
    /// The input handed to a physics file reader, with the format version the caller expects.
    /// </summary>
    public abstract class PhysicsReaderData
    {
        protected PhysicsReaderData(int version)
        {
            Version = version;
        }

        public int Version { get; }
    }
}
