namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// An uploaded model: where the user finishes it on the website.
    /// </summary>
    public class ModelUploadResult
    {
        public string EditModelURL { get; set; }
    }
}
