using System.Collections.Generic;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// What the details page of a gallery model adds to its list entry.
    /// </summary>
    public class GalleryModelDetails
    {
        public int PartCount { get; set; }

        public int LotCount { get; set; }

        public int ColorCount { get; set; }

        public bool HasCustomParts { get; set; }

        public List<GalleryModelDetailsImage> Images { get; set; } = new List<GalleryModelDetailsImage>();

        public List<GalleryModelContentItem> DescriptionContents { get; set; } = new List<GalleryModelContentItem>();
    }
}
