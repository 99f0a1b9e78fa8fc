namespace Script.LDrawFiles
{
    /// <summary>
    /// Gives the primitives of a step their unique ids.
    /// </summary>
    public interface IUIDGenerator
    {
    }
}
