namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// One image of a gallery model's slide show.
    /// </summary>
    public class GalleryModelDetailsImage
    {
        public GalleryImage Image { get; set; }
    }
}
