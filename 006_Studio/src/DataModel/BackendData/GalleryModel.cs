/*
 * Holds the data for one gallery model, with no logic of its own. Its properties are filled and
 * read by other code. Only the publish date is nullable, so it alone can be absent.
 */
using System;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A model of the gallery as lists give it.
    /// </summary>
    public class GalleryModel
    {
        public int ModelId { get; set; }

        public string ModelName { get; set; }

        public User Creator { get; set; }

        public GalleryImage MainThumbnail { get; set; }

        public GalleryImage MainImage { get; set; }

        public DateTime? PublishDate { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public int ViewCount { get; set; }

        public int DownloadCount { get; set; }

        public int LikeCount { get; set; }

        public bool IsModelLiked { get; set; }

        public bool IsDownloadable { get; set; }

        public bool IsPublished { get; set; }
    }
}
