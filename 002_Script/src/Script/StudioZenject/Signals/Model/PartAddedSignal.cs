namespace Script.StudioZenject.Signals.Model
{
    /// <summary>
    /// A part got its object in the scene.
    /// </summary>
    public class PartAddedSignal
    {
        public PartAddedSignal(LDrawPart part)
        {
            Part = part;
        }

        public LDrawPart Part { get; }
    }
}
