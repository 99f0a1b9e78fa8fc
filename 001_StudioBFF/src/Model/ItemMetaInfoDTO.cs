using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// One item's details: its weight in grams and the colours it comes in.
    /// </summary>
    [DataContract(Name = "ItemMetaInfo")]
    public class ItemMetaInfoDTO
    {
        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "weight", EmitDefaultValue = true)]
        public double Weight { get; set; }

        /// <summary>
        /// For a set: its box's size in centimetres.
        /// </summary>
        [DataMember(Name = "boxWidth", EmitDefaultValue = true)]
        public double BoxWidth { get; set; }

        [DataMember(Name = "boxHeight", EmitDefaultValue = true)]
        public double BoxHeight { get; set; }

        [DataMember(Name = "boxLength", EmitDefaultValue = true)]
        public double BoxLength { get; set; }

        [DataMember(Name = "colors", EmitDefaultValue = true)]
        public List<ItemColorDTO> Colors { get; set; }
    }
}
