/*
 * Turns an LDraw model into part counts and subtracts what a brick palette already holds.
 * FlattenModel walks every step and recursively replaces each part whose model is a user-level
 * submodel with that submodel's own parts. ConvertToPartQtyDictionary groups parts by name and
 * mapped color, keeping the first part of each group as the dictionary key. SubtractPartsInPalette
 * then takes those counts against the palette's items. The extension method runs the first two, in
 * order, on fresh collections.
 */
using System.Collections.Generic;
using Studio.Application.Services;

namespace Script.Services.WantedLists
{
    public interface IPartOutService
    {
        void FlattenModel(LDrawModel model, List<LDrawPart> resultParts);
        void ConvertToPartQtyDictionary(List<LDrawPart> parts, Dictionary<LDrawPart, int> resultDict);
        Dictionary<LDrawPart, int> SubtractPartsInPalette(Dictionary<LDrawPart, int> itemToQtyDic, BrickPalette palette);
    }

    public static class PartOutServiceExtension
   {
       // Extension method to simplify the call chain
       public static void FlattenToListAndDictionary(this IPartOutService partOutService, LDrawModel model, out List<LDrawPart> parts, out Dictionary<LDrawPart, int> qtyDict)
       {
           // First flatten the model to get all parts
           parts = new List<LDrawPart>();
           qtyDict = new Dictionary<LDrawPart, int>();
           
           partOutService.FlattenModel(model, parts);
           
           // Then count the parts by type and color
           partOutService.ConvertToPartQtyDictionary(parts, qtyDict);
       }
   }

    public class PartOutService : IPartOutService
    {
        private readonly IColorLibrary _colorLibrary;
        
        public PartOutService(IColorLibrary colorLibrary)
        {
            _colorLibrary = colorLibrary;
        }

        public void FlattenModel(LDrawModel model, List<LDrawPart> resultParts)
        {
            foreach (var step in model.Steps)
            {
                foreach (var primitive in step.SubPrimitives)
                {
                    switch (primitive)
                    {
                        case LDrawPart part:
                        {
                            // Parts with no model, or whose model is not a user-level submodel,
                            // are kept as leaves. Other parts are expanded recursively, so nested
                            // submodels end up as one flat list.
                            if (part.Model is not { IsUserLevelSubModel: true })
                                resultParts.Add(part);
                            else
                                FlattenModel(part.Model, resultParts);
                            break;
                        }
                    }
                }
            }
        }

        public void ConvertToPartQtyDictionary(List<LDrawPart> parts, Dictionary<LDrawPart, int> resultDict)
        {
            List<LDrawPart> regularParts = new List<LDrawPart>();

            // Submodel parts left in the input are expanded just as in FlattenModel, so an
            // unflattened list gives the same counts.
            foreach (var part in parts)
            {
                if (part.Model is not { IsUserLevelSubModel: true })
                    regularParts.Add(part);
                else
                    FlattenModel(part.Model, regularParts);
            }
            
            var partFilenameAndColorIdToPartMapping = new Dictionary<(string, int), LDrawPart>();

            foreach (var part in regularParts)
            {
                var blColorId = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode);
                var partFileName = part.PartName;
                // The group name starts as PartName. It falls back to the model name when the
                // model has no original file name, and otherwise to the item number from PartInfo
                // when that is set.
                if (part.Model != null)
                {
                    if (string.IsNullOrEmpty(part.Model.OriginalFilename))
                        partFileName = part.Model.ModelName;
                    else if (!string.IsNullOrEmpty(part.Model.PartInfo?.BLItemNo)) 
                        partFileName = part.Model.PartInfo.BLItemNo;
                }
                var key = (partFileName, blColorId);

                // The first part seen for a key becomes the entry, and later matches only raise
                // its count. For example, three parts named A in one color give a single entry
                // with value 3.
                if (partFilenameAndColorIdToPartMapping.TryAdd(key, part))
                    resultDict.Add(part, 1);
                else
                {
                    var val = resultDict[partFilenameAndColorIdToPartMapping[key]];
                    resultDict[partFilenameAndColorIdToPartMapping[key]] = val + 1;
                }

            }
        }

        public Dictionary<LDrawPart, int> SubtractPartsInPalette(Dictionary<LDrawPart, int> itemToQtyDic, BrickPalette palette)
        {
            var paletteItemAndQtyDic = new Dictionary<(string, int), int>();

            foreach (var item in palette.AllBucketItemList)
            {
                // Without colored bricks every item keys on color 0, so one entry covers all
                // colors of a file name.
                var key = (item.ModelFileName, (palette.IsHavingColoredBricks ? item.ColorCode : 0));
                // -1 marks an unlimited quantity when the palette does not count bricks. Merging
                // with any -1 stays -1; otherwise quantities add, so 2 and 3 give 5.
                var qty = palette.IsUsingBrickCounting ? item.qty : -1;
                if (paletteItemAndQtyDic.TryGetValue(key, out var existingQty))
                    qty = (existingQty == -1 || qty == -1) ? -1 : existingQty + qty;
                paletteItemAndQtyDic[key] = qty;
            }

            var results = new Dictionary<LDrawPart, int>();

            foreach (var (part, qty) in itemToQtyDic)
            {
                var key = (part.PartName, palette.IsHavingColoredBricks ? part.ColorCode : 0);
                if (paletteItemAndQtyDic.TryGetValue(key, out var paletteQty))
                {
                    // An unlimited palette entry fully covers the part, so the part is left out. A
                    // need of 5 against 3 leaves 2; against 6 it leaves nothing.
                    if (paletteQty == -1) continue;
                    var remainingQty = qty - paletteQty;
                    if (remainingQty > 0) results.Add(part, remainingQty);
                }
                else
                {
                    results.Add(part, qty);
                }
            }

            return results;
        }
    }
}
