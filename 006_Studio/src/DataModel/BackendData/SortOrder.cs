namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Ascending or descending.
    /// </summary>
    public enum SortOrder
    {
        Ascending,
        Descending
    }
}
