namespace Studio.Connectivity
{
    /// <summary>
    /// The kind of a connection point.
    /// </summary>
    public enum PhysicalT
    {
        Stud,
        Hole,
        Axle,
        Ball,
        Hinge,
    }
}
