namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// One block of a gallery model's description: text as HTML, an image or a video link.
    /// </summary>
    public class GalleryModelContentItem
    {
        public ContentItemType ContentType { get; set; }

        public string HTMLText { get; set; }

        public GalleryImage MediaFile { get; set; }

        public string ExternalLinkUrl { get; set; }
    }
}
