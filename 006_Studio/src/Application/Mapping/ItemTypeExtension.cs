/*
 * Converts the data model's item type into its one-letter code and into the backend's item type.
 */
using System;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;

namespace Studio.Application.Mapping
{
    public static class ItemTypeExtension
    {
        /// <summary>
        /// The catalogue's one-letter code of the item type: P, S or M.
        /// </summary>
        public static string Letter(this ItemType itemType, bool upperCase = true)
        {
            // Part, Set and Minifig give P, S and M; any other value throws
            // ArgumentOutOfRangeException instead of picking a default.
            var letter = itemType switch
            {
                ItemType.Part => "P",
                ItemType.Set => "S",
                ItemType.Minifig => "M",
                _ => throw new ArgumentOutOfRangeException(nameof(itemType))
            };
            // With upperCase set to false, Set gives "s".
            return upperCase ? letter : letter.ToLowerInvariant();
        }

        /// <summary>
        /// Unlike the reverse mapping in InventoryItemDTOExtension, an unmatched value throws here
        /// instead of falling back to Part.
        /// </summary>
        public static ItemTypeDTO ToBFFItemType(this ItemType itemType)
        {
            return itemType switch
            {
                ItemType.Part => ItemTypeDTO.Part,
                ItemType.Set => ItemTypeDTO.Set,
                ItemType.Minifig => ItemTypeDTO.Minifig,
                _ => throw new ArgumentOutOfRangeException(nameof(itemType))
            };
        }
    }
}
