using System.IO;

namespace Studio.Connectivity
{
    /// <summary>
    /// A binary physics file, read from the reader's current position.
    /// </summary>
    public class BinaryReaderData : PhysicsReaderData
    {
        public BinaryReaderData(int version, BinaryReader reader)
            : base(version)
        {
            Reader = reader;
        }

        public BinaryReader Reader { get; }
    }
}
