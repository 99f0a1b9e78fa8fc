namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// The kind of one block of a model's description.
    /// </summary>
    public enum ContentItemType
    {
        MarkDownText,
        Image,
        Video
    }
}
