/*
 * Splits set numbers, walks a set's inventory into flat part results, strips pattern codes from
 * item numbers and shortens category names. Inventory enumeration recurses: each entry yields its
 * sticker variants and then its item, and each variant is classified by GetHandlingForPart.
 * Parted-out items feed their sub-entries back into EnumerateInventoryEntry with the multiplied
 * quantity and the inherited color. Results are produced lazily, so the options and mapper are
 * consulted only as the sequence is iterated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.Application.Services;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;

namespace Script.Services.LEGOSetImport
{
    public static class LEGOSetUtility
    {
        /// <summary>
        /// Splits at the first '-': '1234-1' gives '1234' and '1', and 'a-b-c' gives 'a' and 'b-c'.
        /// A number with no dash returns true with sequence left null. Null or empty input returns
        /// false with both outputs null.
        /// </summary>
        public static bool SplitSetNumber(string setNumber, out string setNumberWithoutSequence, out string sequence)
        {
            setNumberWithoutSequence = null;
            sequence = null;

            if (string.IsNullOrEmpty(setNumber)) 
                return false;

            int index = setNumber.IndexOf('-');
            if (index == -1)
            {
                setNumberWithoutSequence = setNumber;
                return true;
            }

            setNumberWithoutSequence = setNumber.Substring(0, index);
            sequence = setNumber[(index+1)..];

            return true;
        }

        public static IEnumerable<LEGOSetEnumerationResult> EnumerateInventory(this InventoryItem inventory, 
            LEGOSetPartOutOptions options, IPartInfoService mapper)
        {
            // Top-level entries start with quantity 1 and parent color 0, so their own quantities
            // and colors pass through unchanged.
            if (inventory.SubItems == null) 
                return Enumerable.Empty<LEGOSetEnumerationResult>();
            
            return inventory.SubItems.SelectMany(
                entry => EnumerateInventoryEntry(entry, 1, 0, options, mapper));
        }

        public static IEnumerable<LEGOSetEnumerationResult> EnumerateInventoryEntry(
            InventoryEntry entry, int parentQuantity, int parentColor, 
            LEGOSetPartOutOptions options, IPartInfoService mapper)
        {
            if (entry.Item == null) 
                yield break;
            
            // Sticker variants are yielded before the entry's main item, and only when the options
            // ask for them.
            if (options.IncludeStickerVariants && entry.StickerVariants != null)
            {
                foreach (var stickerVariant in entry.StickerVariants)
                {
                    foreach (var result in EnumerateInventoryEntryVariant(stickerVariant, parentQuantity, parentColor, options, mapper))
                        yield return result;
                }
            }
            
            var item = entry.Item;
            foreach (var result in EnumerateInventoryEntryVariant(item, parentQuantity, parentColor, options, mapper))
                yield return result;
        }
        
        private static IEnumerable<LEGOSetEnumerationResult> EnumerateInventoryEntryVariant(
            InventoryEntryVariant item, int parentQuantity, int parentColor, 
            LEGOSetPartOutOptions options, IPartInfoService mapper)
        {
            var handling = GetHandlingForPart(item, options, mapper);
            if (handling == LEGOSetPartOutHandling.Exclude)
                return Enumerable.Empty<LEGOSetEnumerationResult>();
            
            // Extra parts are added after the multiplication and are not scaled by the parent. A
            // sub-part with quantity 3 and extra 1 inside a parent of quantity 2 gives 3 * 2 + 1 =
            // 7.
            var quantity = item.Quantity * parentQuantity;
            if (options.IncludeExtraParts)
                quantity += item.ExtraQuantity;
            
            // Color id 0 makes the part take the color passed down from its parent.
            var color = item.ColorId == 0 ? parentColor : item.ColorId;
            
            if (handling == LEGOSetPartOutHandling.PartOut)
            {
                var subItems = item.Item.SubItems;
                // A PartOut item with no sub-items falls through and is emitted as a single
                // result instead of vanishing.
                if (subItems is { Count: > 0 })
                {
                    // Sub-entries go back through EnumerateInventoryEntry, so each gets its own
                    // handling check and sticker variants, with this item's total quantity and
                    // color as its parent values.
                    return item.Item.SubItems.SelectMany(
                        p => EnumerateInventoryEntry(p, quantity, color,
                            options, mapper));
                }
            }
            
            var isSticker = IsSticker(item);
            return Enumerable.Repeat(new LEGOSetEnumerationResult(item, quantity, color, isSticker), 1);
        }

        private static LEGOSetPartOutHandling GetHandlingForPart(InventoryEntryVariant item, LEGOSetPartOutOptions options, IPartInfoService mapper)
        {
            // The checks run in a fixed order, so a minifig or set is never tested as a sprue or
            // sticker.
            if (item.Item.ItemType == ItemType.Minifig)
            {
                return options.MinifigHandling;
            }

            if (item.Item.ItemType == ItemType.Set)
                return options.SetHandling;

            if (IsSpruePart(item))
                return options.SpruePartHandling;

            // Stickers only ever get Include or Exclude, so a sticker is never parted out.
            if (IsSticker(item))
            {
                if (!options.IncludeStickers) return LEGOSetPartOutHandling.Exclude;
                return LEGOSetPartOutHandling.Include;
            }

            // Parts with no mapping, or with only an unofficial one, use the missing-parts
            // handling. Every other part is included.
            var partInfo = mapper.GetFirstMappingInfoFromBLItemNo(item.Item.ItemNumber);
            if (partInfo == null || !partInfo.IsOfficialPart) 
                return options.MissingPartsHandling;

            return LEGOSetPartOutHandling.Include;
        }
        
        private static bool IsSpruePart(InventoryEntryVariant item)
        {
            // Case-insensitive match on 'sprue' in either the number or the name. A null number or
            // name counts as no match.
            return (item.Item.ItemNumber?.Contains("sprue", StringComparison.OrdinalIgnoreCase) ?? false)
                   || (item.Item.ItemName?.Contains("sprue", StringComparison.OrdinalIgnoreCase) ?? false);
        }
        
        private static bool IsSticker(InventoryEntryVariant item)
        {
            return item.Item.ItemNumber.Contains("stk", StringComparison.OrdinalIgnoreCase);
        }

        public static bool TryGetNonPatternBLItemNo(string blItemNo, out string itemNumberWithoutPattern)
        {
            // Cuts at the first 'p' and keeps any suffix from the next 'c' after it. 'ab1p05c02'
            // gives 'ab1c02' and 'ab1p05' gives 'ab1'. A number with no 'p' returns false with a
            // null output.
            int patternStart = blItemNo.IndexOf("p", StringComparison.OrdinalIgnoreCase);
            if (patternStart == -1)
            {
                itemNumberWithoutPattern = null;
                return false;
            }

            var baseItemNo = blItemNo.Substring(0, patternStart);
            
            // In case the pattern has the color at the end, keep the color suffix
            int colorInPatternStart = blItemNo.IndexOf("c", patternStart, StringComparison.OrdinalIgnoreCase);
            if (colorInPatternStart == -1)
            {
                itemNumberWithoutPattern = baseItemNo;
                return true;
            }

            var colorInPatternStr = blItemNo.Substring(colorInPatternStart);
            itemNumberWithoutPattern = baseItemNo + colorInPatternStr;
            return true;
        }

        /// <summary>
        /// Converts e.g. 'Cook & Speak / Baking' to 'Cook & Speak'
        /// </summary>
        public static string ToMainCategory(string fullCategory)
        {
            // The text before the first '/' is trimmed, but a name with no '/' is returned as is,
            // untrimmed.
            int index = fullCategory.IndexOf('/');
            return index < 0 ? fullCategory : fullCategory.AsSpan(0, index).Trim().ToString();
        }
    }
}
