/*
 * Describes one set by its number, name, category, release year and two counts, parts and lots;
 * every member is written even when unset.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "LEGOSetInfo")]
    public class LEGOSetInfoDTO
    {
        [DataMember(Name = "setNumber", EmitDefaultValue = true)]
        public string SetNumber { get; set; }

        [DataMember(Name = "setName", EmitDefaultValue = true)]
        public string SetName { get; set; }

        /// <summary>
        /// The full category, "Main/Sub" or just "Main".
        /// </summary>
        [DataMember(Name = "categoryName", EmitDefaultValue = true)]
        public string CategoryName { get; set; }

        /// <summary>
        /// Written as 0 when unset, because the type is a non-nullable int and EmitDefaultValue is
        /// true.
        /// </summary>
        [DataMember(Name = "releaseYear", EmitDefaultValue = true)]
        public int ReleaseYear { get; set; }

        [DataMember(Name = "partCount", EmitDefaultValue = true)]
        public int PartCount { get; set; }

        [DataMember(Name = "lotCount", EmitDefaultValue = true)]
        public int LotCount { get; set; }
    }
}
