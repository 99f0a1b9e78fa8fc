namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// An image or file of the gallery, by address.
    /// </summary>
    public class GalleryImage
    {
        public string Url { get; set; }
    }
}
