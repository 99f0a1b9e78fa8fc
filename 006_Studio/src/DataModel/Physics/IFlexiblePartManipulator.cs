namespace Studio.DataModel.Physics
{
    /// <summary>
    /// A flexible part (chain, hose) bent through a mass-spring model.
    /// </summary>
    public interface IFlexiblePartManipulator
    {
        LDrawPart FlexiblePart { get; }
    }
}
