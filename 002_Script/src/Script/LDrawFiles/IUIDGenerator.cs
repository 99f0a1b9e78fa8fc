namespace Script.LDrawFiles
{
    /// <summary>
    /// Gives the steps of a model, and what they hold, their unique ids.
    /// </summary>
    public interface IUIDGenerator
    {
        void AssignUID(LDrawStep step);
    }
}
