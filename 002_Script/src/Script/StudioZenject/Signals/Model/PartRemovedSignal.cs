namespace Script.StudioZenject.Signals.Model
{
    /// <summary>
    /// A part was taken out of a step and its object out of the scene.
    /// </summary>
    public class PartRemovedSignal
    {
        public PartRemovedSignal(LDrawStep step, LDrawPart part)
        {
            Step = step;
            Part = part;
        }

        public LDrawStep Step { get; }

        public LDrawPart Part { get; }
    }
}
