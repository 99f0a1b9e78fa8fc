namespace Studio.Presentation.Camera
{
    /// <summary>
    /// A side the viewport camera can be set to look from.
    /// </summary>
    public enum CameraOrientation
    {
        Front,
        Back,
        Left,
        Right,
        Top,
        Bottom,
    }
}
