namespace Studio.Application.RuntimeInfo.DataTypes
{
    /// <summary>
    /// The mode the program runs in: building models, or the instruction maker (IS).
    /// </summary>
    public enum StudioMode
    {
        BuildMode,
        IS
    }
}
