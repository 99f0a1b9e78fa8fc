namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// How gallery models are sorted.
    /// </summary>
    public enum GalleryModelSortType
    {
        PublishDate,
        Likes,
        Views,
        Downloads,
        RecentlyLiked,
        StaffPick
    }
}
