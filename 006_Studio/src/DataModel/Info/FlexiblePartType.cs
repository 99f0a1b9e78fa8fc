namespace Studio.DataModel.Info
{
    /// <summary>
    /// The kind of a flexible part; None for a rigid one.
    /// </summary>
    public enum FlexiblePartType
    {
        None,
        Hose_3mm,
        ShortChain,
    }
}
