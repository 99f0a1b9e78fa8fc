/*
 * Places a LEGO set's parts into the scene as individual loose bricks laid out in a grid.
 * ImportSetAsync first swaps in any replacement parts and sets aside those still lacking an LDraw
 * number. It then sorts the rest by weight and colour and touches each already optimized model's
 * meta-info flag. For every part it waits until the model is optimized and fully loaded, then adds
 * one brick per unit of quantity. Bricks fill columns along Z and wrap to a new column along X.
 * Progress is reported per part, and the viewport is zoomed to fit at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.Services.LEGOSetImport.Categories;
using Studio.Application.Services;
using Studio.Common;
using UnityEngine;
using Zenject;

namespace Script.Services.LEGOSetImport
{
    public class LEGOSetImportMethodLooseParts : ILEGOSetImportMethod
    {
        /// <summary>
        /// Gap in scene units left between neighbouring bricks in a column and between columns.
        /// </summary>
        private const int k_PartSpacing = 10;
        private readonly BLStudioWrapper _blStudioWrapper;
        private readonly IBrickMetaInfoService _brickMetaInfoManager;
        public string DisplayName => "As parts";

        public LEGOSetImportMethodLooseParts(BLStudioWrapper blStudioWrapper, IBrickMetaInfoService brickMetaInfoManager)
        {
            _blStudioWrapper = blStudioWrapper;
            _brickMetaInfoManager = brickMetaInfoManager;
        }

        /// <summary>
        /// Loose-part import is offered for every set, so this always reports true.
        /// </summary>
        public UniTask<bool> CanImportSetAsync(LEGOSetQueryResultItem setNumber)
        {
            return UniTask.FromResult(true);
        }

        public async UniTask<List<LEGOSetPartInfo>> ImportSetAsync(LEGOSetQueryResultItem info, IReadOnlyList<LEGOSetPartInfo> parts, Dictionary<string, LEGOSetPartInfo> replacementDict, System.Threading.CancellationToken cancellationToken, IProgress<Studio.DataModel.Info.BasicProgressData> progressUpdate = null)
        {
            var notImportedParts = new List<LEGOSetPartInfo>();
            var allParts = new List<LEGOSetPartInfo>();

            foreach (var part in parts)
            {
                var partToImport = part;
                var replaced = false;
                LEGOSetPartInfo replacementPart;
                // The replacement dictionary is keyed by BrickLink item number and may be null, in
                // which case the original part is used unchanged.
                if (replacementDict?.TryGetValue(part.BLItemNumber, out replacementPart) is true)
                {
                    replaced     = true;
                    partToImport = replacementPart;
                }

                // Parts with no LDraw number cannot be placed and are handed back to the caller
                // instead.
                if (string.IsNullOrEmpty(partToImport.LDrawItemNumber))
                {
                    // Do nothing if replaced parts don't have LDrawItemNumber.
                    if (!replaced)
                    {
                        Debug.LogError(
                            $"A missing part BLItemNumber: {part.BLItemNumber}, without an LDrawItemNumber, was being imported without having a replacement part or user selecting to skip its replacement.");
                    }

                    // The entry recorded is the replacement when one exists, not the original
                    // part.
                    notImportedParts.Add(partToImport);
                    continue;
                }

                allParts.Add(partToImport);
            }

            // Orders parts by weight in the reverse of Vertex.FastCompare's result, with 1f passed
            // as its third argument. Ties on weight fall back to ascending LDraw colour ID, so
            // same-weight parts of one colour end up next to each other.
            allParts.Sort((x, y) =>
            {
                var i = Vertex.FastCompare((float)_brickMetaInfoManager.GetWeight(x.BLItemNumber), (float)_brickMetaInfoManager.GetWeight(y.BLItemNumber), 1f);
                if (i != 0)
                {
                    return i * -1;
                }

                return x.LDrawColorID - y.LDrawColorID;
            });

            // Counts individual bricks, not part entries: two entries with quantities 4 and 6 give
            // 10. This total drives both the progress bar and the grid size.
            var totalBrickCount = allParts.Sum(p => p.Quantity);

            progressUpdate?.Report(new(totalBrickCount, 0));

            foreach (var part in allParts)
            {
                if (string.IsNullOrEmpty(part.LDrawItemNumber))
                {
                    notImportedParts.Add(part);
                    continue;
                }

                // Reads IsFullyLoadedWithMetaInfo for every already optimized model and discards
                // the value, so the getter runs for all parts up front rather than only when the
                // placement loop reaches each one.
                if (ModelLibrary.Instance.IsModelOptimized(part.LDrawItemNumber))
                {
                    _ = ModelLibrary.Instance.GetModelForFileName(part.LDrawItemNumber).IsFullyLoadedWithMetaInfo;
                }
            }

            var addedBricks     = new List<LDrawPart>();
            // Bricks per column is the integer square root of the total, at least 1, so the layout
            // is roughly square: 10 bricks give 3 per column over 4 columns, and 0 bricks still
            // give 1.
            var columnCount     = Mathf.Max(1, (int)Mathf.Sqrt(totalBrickCount));
            var addedBrickCount = 0;
            // posX and posZ mark where the next brick's left-top-near corner goes. maxPosX tracks
            // the farthest right edge in the current column so the next column starts clear of it.
            var posX            = 0;
            var posZ            = 0;
            var maxPosX         = 0;

            foreach (var part in allParts)
            {
                // If cancellation was requested, cleanup already imported parts and return.
                if (cancellationToken.IsCancellationRequested)
                {
                    // Cancellation is checked once per part entry, so all bricks of the current
                    // entry finish first. Every brick added so far is removed, and an empty list
                    // is returned instead of the not-imported parts.
                    _blStudioWrapper.removeBricks(addedBricks, false);
                    return new();
                }

                // Yields a frame at a time until the model is optimized and fully loaded with meta
                // info, so each brick is created from a ready model.
                while (!ModelLibrary.Instance.IsModelOptimized(part.LDrawItemNumber) ||
                    !ModelLibrary.Instance.GetModelForFileName(part.LDrawItemNumber).IsFullyLoadedWithMetaInfo)
                {
                    await UniTask.Yield();
                }

                for (var i = 0; i < part.Quantity; i++)
                {
                    var ldPart = new LDrawPart(part.LDrawItemNumber);
                    // When the library has no model for the number, the placeholder model is given
                    // the part's number and description.
                    if (ldPart.Model.isNullModel)
                    {
                        ldPart.Model.ModelName   = part.LDrawItemNumber;
                        ldPart.Model.Description = part.PartDescription;
                    }
                    ldPart.ColorCode = part.LDrawColorID;

                    // Offsets the brick by its own corners so its left-top-near corner sits at
                    // (posX, posZ), and lifts it by its right-bottom-far y.
                    ldPart.Position = new(posX - ldPart.getLeftTopNearCorner().x, -ldPart.getRightBottomFarCorner().y, posZ - ldPart.getLeftTopNearCorner().z);
                    if (maxPosX < ldPart.getRightBottomFarCorner().x)
                    {
                        maxPosX = (int)ldPart.getRightBottomFarCorner().x;
                    }

                    // The next brick in the column starts k_PartSpacing past this brick's far Z,
                    // which is read after the position has been set.
                    posZ = (int)ldPart.getRightBottomFarCorner().z + k_PartSpacing;

                    _blStudioWrapper.addBrick(ldPart);
                    addedBricks.Add(ldPart);

                    addedBrickCount++;

                    // After every columnCount bricks the column wraps: Z returns to 0 and X moves
                    // past the widest brick of the finished column. With 3 per column, bricks 3, 6
                    // and 9 each trigger a wrap.
                    if ((addedBrickCount != 0) && ((addedBrickCount % columnCount) == 0))
                    {
                        posZ = 0;
                        posX = maxPosX + k_PartSpacing;

                        maxPosX = 0;
                    }
                }

                // Reported once per part entry, so the value jumps by that entry's whole quantity.
                progressUpdate?.Report(new(totalBrickCount, addedBrickCount));
            }

            //Fit the model into the viewport automatically
            ViewportsManager.Instance.CurrentViewport.zoomToFit(false);

            // Holds the parts skipped for lacking an LDraw number, whether they were originals or
            // replacements.
            return notImportedParts;
        }
    }
}
