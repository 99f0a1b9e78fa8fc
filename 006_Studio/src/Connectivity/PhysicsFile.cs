namespace Studio.Connectivity
{
    /// <summary>
    /// The parsed contents of one physics file.
    /// </summary>
    public abstract class PhysicsFile
    {
    }
}
