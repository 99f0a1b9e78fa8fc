namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// How recently a gallery model was published.
    /// </summary>
    public enum GalleryPublishDateFilter
    {
        AnyTime,
        Last24Hours,
        Last7Days,
        Last30Days
    }
}
