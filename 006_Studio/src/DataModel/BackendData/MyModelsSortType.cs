namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// How the user's own models are sorted.
    /// </summary>
    public enum MyModelsSortType
    {
        ModifiedDate,
        CreationDate,
        ModelName
    }
}
