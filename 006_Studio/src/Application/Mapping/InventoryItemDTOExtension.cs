/*
 * Maps inventory items and their sub-item entries into the data model. The item and variant
 * mappers call each other, so nesting of any depth is mapped the same way. Null inputs map to
 * null, and null sub-item or variant lists stay null rather than becoming empty.
 */
using System.Linq;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;

namespace Studio.Application.Mapping
{
    public static class InventoryItemDTOExtension
    {
        public static InventoryItem MapToDataModel(this InventoryItemDTO item)
        {
            if (item == null)
            {
                return null;
            }

            return new InventoryItem
            {
                ItemNumber = item.ItemNumber,
                ItemName = item.ItemName,
                ItemType = item.ItemType switch
                {
                    ItemTypeDTO.Set => ItemType.Set,
                    ItemTypeDTO.Minifig => ItemType.Minifig,
                    _ => ItemType.Part
                },
                SubItems = item.SubItems?.Select(e => new InventoryEntry
                {
                    Item = e.Item.MapToDataModel(),
                    StickerVariants = e.StickerVariants?.Select(v => v.MapToDataModel()).ToList()
                }).ToList()
            };
        }

        public static InventoryEntryVariant MapToDataModel(this InventoryEntryVariantDTO variant)
        {
            if (variant == null)
            {
                return null;
            }

            return new InventoryEntryVariant
            {
                Item = variant.Item.MapToDataModel(),
                Quantity = variant.Quantity,
                ExtraQuantity = variant.ExtraQuantity,
                ColorId = variant.ColorId
            };
        }
    }
}
