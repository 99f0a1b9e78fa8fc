namespace Studio.Presentation.Camera
{
    /// <summary>
    /// A face of the orientation cube, named by the axis it faces in the cube's own space.
    /// </summary>
    public enum CubeFace
    {
        Right,
        Left,
        Up,
        Down,
        Forward,
        Back,
    }
}
