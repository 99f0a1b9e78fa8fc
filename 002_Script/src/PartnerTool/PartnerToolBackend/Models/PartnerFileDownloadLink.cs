using System;

namespace PartnerTool.PartnerToolBackend.Models
{
    public class PartnerFileDownloadLink
    {
        /// <summary>
        /// Display filename of the download file, without relative url.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Size is an int, so files of 2 GiB or more cannot be represented.
        /// </summary>
        public string PresignedUrl { get; set; }

        public DateTime? UtcExpiration { get; set; }

        /// <summary>
        /// Last Modified time of requested file, in UTC.
        /// </summary>
        public DateTime? UtcLastModified { get; set; }

        /// <summary>
        /// Bytes of the file
        /// </summary>
        public int Size { get; set; }
    }
}
