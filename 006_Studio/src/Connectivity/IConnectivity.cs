namespace Studio.Connectivity
{
    /// <summary>
    /// A connection point of a part.
    /// </summary>
    public interface IConnectivity : IPhysics
    {
        PhysicalT ConnType { get; }

        LDrawPart ParentPart { get; set; }

        LDrawPart OriginalParentPart { get; set; }

        void updateConnectivityOrientationInfo();
    }
}
