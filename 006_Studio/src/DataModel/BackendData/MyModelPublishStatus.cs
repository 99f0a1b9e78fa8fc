namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Which of the user's own models are listed.
    /// </summary>
    public enum MyModelPublishStatus
    {
        All,
        StudioGallery,
        Unpublished
    }
}
