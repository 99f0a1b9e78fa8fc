/*
 * Builds a wanted-list upload body from a list name and its items. The constructor stores the
 * caller's list reference, and a null name or list is still written.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "UploadWantedListRequest")]
    public class UploadWantedListRequestDTO
    {
        public UploadWantedListRequestDTO(string name, List<WantedListItemDTO> items)
        {
            Name = name;
            Items = items;
        }

        [DataMember(Name = "name", EmitDefaultValue = true)]
        public string Name { get; set; }

        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<WantedListItemDTO> Items { get; set; }
    }
}
