namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// The gallery categories the code names; their display names are the categories' names.
    /// </summary>
    public enum GalleryCategoryFilter
    {
        All,
        StaffPicks,
        Recommend
    }
}
