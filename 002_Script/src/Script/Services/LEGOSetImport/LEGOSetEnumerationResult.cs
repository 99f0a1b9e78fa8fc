/*
 * Immutable value holding one enumerated inventory entry with its summed quantity, resolved colour
 * id and sticker flag; FlattenInventory merges and keys parts on it, and the part count sums
 * TotalQuantity.
 */
using Studio.BFF.Model;
using Studio.DataModel.BackendData;

namespace Script.Services.LEGOSetImport
{
    public struct LEGOSetEnumerationResult
    {
        public readonly InventoryEntryVariant Item;
        public readonly int TotalQuantity;
        public readonly int FinalColorId;
        public readonly bool IsSticker;

        public LEGOSetEnumerationResult(
            InventoryEntryVariant item,
            int totalQuantity,
            int finalColorId,
            bool isSticker)
        {
            Item = item;
            TotalQuantity = totalQuantity;
            FinalColorId = finalColorId;
            IsSticker = isSticker;
        }
    }
}
