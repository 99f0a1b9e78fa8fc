namespace Studio.Connectivity
{
    /// <summary>
    /// The solid a collider is made of.
    /// </summary>
    public enum ColliderShape
    {
        Box,
        Sphere,
        Cylinder,
    }
}
