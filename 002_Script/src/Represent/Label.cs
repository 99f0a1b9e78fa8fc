namespace Represent
{
    /// <summary>
    /// A text label shown in the 3D scene.
    /// </summary>
    public class Label
    {
    }
}
