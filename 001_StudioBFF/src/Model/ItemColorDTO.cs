/*
 * Carries a bare colour id as the "ItemColor" contract; zero is still written.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "ItemColor")]
    public class ItemColorDTO
    {
        [DataMember(Name = "colorId", EmitDefaultValue = true)]
        public int ColorId { get; set; }
    }
}
