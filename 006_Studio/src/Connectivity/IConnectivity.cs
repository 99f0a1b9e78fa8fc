namespace Studio.Connectivity
{
    /// <summary>
    /// A connection point of a part.
    /// </summary>
    public interface IConnectivity : IPhysics
    {
        PhysicalT ConnType { get; }
    }
}
