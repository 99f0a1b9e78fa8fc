namespace Studio.Connectivity
{
    /// <summary>
    /// Parses one kind of physics file; false when the input is not a valid file of that kind.
    /// </summary>
    public interface IPhysicsFileReader
    {
        bool TryReadFile(PhysicsReaderData data, out PhysicsFile file);
    }
}
