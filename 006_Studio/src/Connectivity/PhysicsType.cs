namespace Studio.Connectivity
{
    /// <summary>
    /// Which kind of physics file a reader parses.
    /// </summary>
    public enum PhysicsType
    {
        Connectivity,
        Collider,
    }
}
