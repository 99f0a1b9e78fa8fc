/*
 * Describes one gallery model as the list queries return it, and as PutLikeAsync and PostViewAsync
 * return it: its creator, images, dates, counts and flags.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A gallery model as lists give it.
    /// </summary>
    [DataContract(Name = "GalleryModel")]
    public class GalleryModelDTO
    {
        [DataMember(Name = "modelId", EmitDefaultValue = true)]
        public int ModelId { get; set; }

        [DataMember(Name = "modelName", EmitDefaultValue = true)]
        public string ModelName { get; set; }

        [DataMember(Name = "creator", EmitDefaultValue = true)]
        public GalleryUserDTO Creator { get; set; }

        [DataMember(Name = "mainThumbnailUrl", EmitDefaultValue = true)]
        public string MainThumbnailUrl { get; set; }

        [DataMember(Name = "mainImageUrl", EmitDefaultValue = true)]
        public string MainImageUrl { get; set; }

        /// <summary>
        /// PublishDate is nullable, so it reads as null when the reply gives no date. CreationDate
        /// and ModifiedDate are not nullable, so a missing one deserializes as DateTime.MinValue.
        /// </summary>
        [DataMember(Name = "publishDate", EmitDefaultValue = true)]
        public System.DateTime? PublishDate { get; set; }

        [DataMember(Name = "creationDate", EmitDefaultValue = true)]
        public System.DateTime CreationDate { get; set; }

        [DataMember(Name = "modifiedDate", EmitDefaultValue = true)]
        public System.DateTime ModifiedDate { get; set; }

        /// <summary>
        /// The counts are ints taken from the reply; a missing count deserializes as 0.
        /// </summary>
        [DataMember(Name = "viewCount", EmitDefaultValue = true)]
        public int ViewCount { get; set; }

        [DataMember(Name = "downloadCount", EmitDefaultValue = true)]
        public int DownloadCount { get; set; }

        [DataMember(Name = "likeCount", EmitDefaultValue = true)]
        public int LikeCount { get; set; }

        /// <summary>
        /// All flags default to false when they are missing from the reply.
        /// </summary>
        [DataMember(Name = "isLiked", EmitDefaultValue = true)]
        public bool IsLiked { get; set; }

        [DataMember(Name = "isDownloadable", EmitDefaultValue = true)]
        public bool IsDownloadable { get; set; }

        [DataMember(Name = "isPublished", EmitDefaultValue = true)]
        public bool IsPublished { get; set; }
    }
}
