/*
 * Coordinates importing a LEGO set: it lists which registered import methods accept a set, fetches
 * and flattens the set's inventory, and lets the user resolve missing parts before handing the
 * parts to the chosen method. ImportInteractivelyAsync splits stickers off the part list and
 * gathers parts with no LDraw number or an undetermined match. If any exist, it merges duplicates
 * by BrickLink number and shows a replace dialog whose submit or cancel completes an awaited task.
 * The import itself runs fire-and-forget behind a shared ProgressBox whose abort button cancels
 * the method. A success dialog is created only when the method finishes without an abort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Script.Services.Inventory;
using Script.Services.LEGOSetImport.Categories;
using Script.UI_Script.Toolkit.Controllers.LEGOSetImporter;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using UnityEngine;

namespace Script.Services.LEGOSetImport
{
    public class LEGOSetImportService : ILEGOSetImportService
    {
        /// <summary>
        /// Used whenever the caller passes no options: everything is parted out, stickers and
        /// sticker variants are included, and extra parts are not.
        /// </summary>
        public static readonly LEGOSetPartOutOptions DefaultSetPartOutOptions = new()
        {
            IncludeStickers         = true,
            IncludeExtraParts       = false,
            MinifigHandling         = LEGOSetPartOutHandling.PartOut,
            SetHandling             = LEGOSetPartOutHandling.PartOut,
            MissingPartsHandling    = LEGOSetPartOutHandling.PartOut,
            SpruePartHandling       = LEGOSetPartOutHandling.PartOut,
            IncludeStickerVariants  = true
        };

        private readonly ILEGOSetPartReplaceController.Factory            _partReplaceControllerFactory;
        private readonly ILEGOSetInfoService                              _setInfoService;
        private readonly IInventoryService                                _inventoryService;
        private readonly List<ILEGOSetImportMethod>                       _importMethods;
        private readonly ILEGOSetImportSuccessController.Factory _importSuccessControllerFactory;

        /// <summary>
        /// Initiator key set on the shared ProgressBox and passed again when completing it.
        /// </summary>
        private const string k_ProgressBoxKey = nameof(LEGOSetImportService);

        public LEGOSetImportService(ILEGOSetPartReplaceController.Factory partReplaceControllerFactory, ILEGOSetInfoService setInfoService, 
            IInventoryService inventoryService, List<ILEGOSetImportMethod> importMethods, 
            ILEGOSetImportSuccessController.Factory importSuccessControllerFactory)
        {
            _partReplaceControllerFactory = partReplaceControllerFactory;
            _setInfoService               = setInfoService;
            _inventoryService             = inventoryService;
            _importMethods                = importMethods;
            _importSuccessControllerFactory = importSuccessControllerFactory;
        }

        /// <summary>
        /// Checks run concurrently, so the result follows the order in which checks finish, not the
        /// registration order. A method that reports false is left out.
        /// </summary>
        public async UniTask<List<ILEGOSetImportMethod>> GetImportMethodsAsync(LEGOSetQueryResultItem setInfo)
        {
            var tasks  = new List<UniTask>();
            var result = new List<ILEGOSetImportMethod>();
            foreach (var method in _importMethods)
            {
                tasks.Add(CheckImportMethodAsync(method, setInfo, result));
            }

            await UniTask.WhenAll(tasks);

            return result;
        }

        private async UniTask CheckImportMethodAsync(ILEGOSetImportMethod method, LEGOSetQueryResultItem setInfo, 
            List<ILEGOSetImportMethod> result)
        {
            if (await method.CanImportSetAsync(setInfo))
            {
                // Guards the shared list that every concurrent check appends to.
                lock (result)
                {
                    result.Add(method);
                }
            }
        }

        /// <summary>
        /// Imports LEGO Set, interacting with the user if there are missing parts.
        /// </summary>
        public async UniTask<bool> ImportInteractivelyAsync(LEGOSetQueryResultItem setInfo,
            ILEGOSetImportMethod importMethod,
            LEGOSetPartOutOptions? setPartOutOptions = null, Func<UniTask> confirmCallback = null)
        {
            setPartOutOptions ??= DefaultSetPartOutOptions;

            /*
             * Import set:
             * - Check for missing parts.
             * - If missing parts are detected, the user is prompted to either continue without them or provide
             * replacement values for them.
             * - If no missing parts are detected or the missing parts were replaced with valid numbers, the set import
             * proceeds.
             */

            var partsInventoryItem = await _inventoryService.GetInventoryAsync(setInfo.SetNumber, ItemType.Set);
            // Flattens the inventory into individual part entries according to the part-out
            // options.
            var partsInfoList      = _setInfoService.FlattenInventory(partsInventoryItem, setPartOutOptions.Value);

            var parts = new List<LEGOSetPartInfo>(partsInfoList);
            // Removes stickers from parts list.
            // We can't simply skip stickers at importing stage because we need them to be resolved at the replace parts dialog.
            parts.RemoveAll(p => p.IsSticker);

            // Sticker BrickLink numbers are kept separately and passed to the replace dialog.
            var stickers = partsInfoList.Where(p => p.IsSticker).Select(p => p.BLItemNumber).ToList();

            // Collects parts which don't have an LDrawItemNumber or are undetermined.
            // Those have to be resolved at the replace parts dialog.
            var errorParts = new List<LEGOSetPartInfo>();
            foreach (var missingPartInfo in parts)
            {
                // A part needs resolving when it has no LDraw number or its match is undetermined.
                if (string.IsNullOrEmpty(missingPartInfo.LDrawItemNumber) || missingPartInfo.IsUndetermined)
                {
                    errorParts.Add(missingPartInfo);
                }
            }

            if (errorParts.Count > 0)
            {
                return await ImportWithMissingPartsAsync(setInfo, importMethod, parts, errorParts, stickers, confirmCallback);
            }

            // confirmCallback finishes before the import starts.
            if (confirmCallback != null)
            {
                await confirmCallback();
            }

            // Started without awaiting: true is returned as soon as the import begins, not when it
            // ends.
            ImportSetAsync(setInfo, importMethod, parts, null).Forget();

            return true;
        }
        private async UniTask<bool> ImportWithMissingPartsAsync(LEGOSetQueryResultItem setInfo, ILEGOSetImportMethod importMethod, 
            IReadOnlyList<LEGOSetPartInfo> parts, List<LEGOSetPartInfo> errorPartList, IReadOnlyList<string> stickers,
            Func<UniTask> confirmCallback)
        {
            // Keeps only BrickLink numbers that appear in more than one error entry; single
            // entries pass through unchanged.
            var groupedByIDToHandle = errorPartList.GroupBy(part => part.BLItemNumber).Where(group => group.Count() > 1).ToArray();

            if (groupedByIDToHandle.Length > 0)
            {
                // If some parts have the same ID, we need to group them and only replace the grouped parts in bulk in replace window.
                CombinePartsByIDUsingFirstValues(groupedByIDToHandle, errorPartList, parts, out var updatedErrorPartsList, out var updatedPartsList);

                errorPartList = updatedErrorPartsList;
                parts = updatedPartsList;
            }

            // Waits until the user submits or cancels the replace dialog.
            var replacement = await HandleMissingParts(errorPartList, stickers);
            if (replacement.IsCompleted)
            {
                if (confirmCallback != null)
                {
                    await confirmCallback();
                }

                // Runs only after a submit; on cancel, false is returned and nothing is imported.
                ImportSetAsync(setInfo, importMethod, parts, replacement.ReplacementParts).Forget();
            }

            return replacement.IsCompleted;
        }

        /// <summary>
        /// Builds one entry per duplicated BrickLink number. Quantities are summed and every other
        /// listed field comes from the group's first entry, so error entries A qty 2 and A qty 5
        /// become one A qty 7 with the first entry's colour. Every entry with a combined number is
        /// dropped from both the full list and the error list, including full-list entries that
        /// were not errors. The combined entries are then appended to the end of each list.
        /// </summary>
        private static void CombinePartsByIDUsingFirstValues(IEnumerable<IGrouping<string, LEGOSetPartInfo>> groupedByIDToCombine, List<LEGOSetPartInfo> originalErrorPartsList, IEnumerable<LEGOSetPartInfo> originalPartsList, out List<LEGOSetPartInfo> updatedErrorPartsList, out List<LEGOSetPartInfo> updatedPartsList)
        {
            // Group parts by ID, using first instance's values for the linked values.
            // AKA Combine quantities of dependent (Set or Minifig) contents by BLItemNumber:
            var combinedParts = groupedByIDToCombine.Select(x => new LEGOSetPartInfo
            {
                BLItemNumber = x.Key,
                PartDescription = x.First().PartDescription,
                ImageURL = x.First().ImageURL,
                ItemType = x.First().ItemType,
                Quantity = x.Sum(part => part.Quantity),
                ColorName = x.First().ColorName,
                BLColorID = x.First().BLColorID,
                LDrawColorID = x.First().LDrawColorID,
                LDrawItemNumber = x.First().LDrawItemNumber,
                CatalogURL = x.First().CatalogURL
            }).ToList();

            var partsCombined = combinedParts.Select(part => part.BLItemNumber).ToHashSet();

            // Remove combined parts from the parts list before adding the combined ones
            updatedPartsList = originalPartsList.Where(part => !partsCombined.Contains(part.BLItemNumber)).ToList();
            updatedPartsList.AddRange(combinedParts);

            // Remove combined error parts before returning updated list
            updatedErrorPartsList = originalErrorPartsList.Where(missingPart => !partsCombined.Contains(missingPart.BLItemNumber)).ToList();
            updatedErrorPartsList.AddRange(combinedParts);
        }

        /// <summary>
        /// Carries whether the replace dialog was submitted and, if so, the replacements keyed by
        /// BrickLink number.
        /// </summary>
        private readonly struct PartReplacementResult
        {
            public readonly bool IsCompleted;
            public readonly Dictionary<string, LEGOSetPartInfo> ReplacementParts;

            public PartReplacementResult(bool isCompleted, Dictionary<string, LEGOSetPartInfo> replacementParts)
            {
                IsCompleted = isCompleted;
                ReplacementParts = replacementParts;
            }
        }

        /// <summary>
        /// Turns the replace dialog's events into an awaitable result. Because TrySetResult is
        /// used, only the first of Submitted or Cancelled decides the outcome and later events are
        /// ignored. On cancel the dictionary stays empty.
        /// </summary>
        private async Task<PartReplacementResult> HandleMissingParts(IReadOnlyList<LEGOSetPartInfo> errorPartList, IReadOnlyList<string> stickers)
        {
            var replacementPartsDictionary = new Dictionary<string, LEGOSetPartInfo>();

            var controller            = _partReplaceControllerFactory.Create(errorPartList, stickers);
            var replaceTaskCompletionSource = new UniTaskCompletionSource<bool>();

            var task = replaceTaskCompletionSource.Task;

            controller.Cancelled += () => replaceTaskCompletionSource.TrySetResult(false);
            controller.Submitted += replacementDict =>
            {
                replacementPartsDictionary = replacementDict;
                replaceTaskCompletionSource.TrySetResult(true);
            };

            var completed = await task;

            return new(completed, replacementPartsDictionary);
        }

        private async UniTask ImportSetAsync(LEGOSetQueryResultItem setInfo, ILEGOSetImportMethod method, IReadOnlyList<LEGOSetPartInfo> parts, Dictionary<string, LEGOSetPartInfo> replacementDict)
        {
            // Create progress box if missing
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance();
            }

            // Tags the box with this service's key, the same key later passed to Complete.
            ProgressBox.current.SetInitiatorKey(k_ProgressBoxKey);

            // Progress<T> posts each report through the SynchronizationContext current at
            // construction, so UpdateExportProgress runs there rather than on the reporting code's
            // thread.
            var progressUpdate = new Progress<BasicProgressData>(UpdateExportProgress);

            // Configuration of the box is deferred by one frame after it is created and tagged.
            await UniTask.NextFrame();

            // Starts with the number of part entries as the total; reports from the method later
            // overwrite value and total, in bricks for the loose-part method.
            ProgressBox.current.TotalCount = parts.Count;
            ProgressBox.current.setProgressInfo($"Importing LEGO Set: {setInfo.SetNumber}");

            var cts = new CancellationTokenSource();

            // aborted records the abort separately, since the methods shown return normally on
            // cancellation rather than throwing.
            var aborted = false;
            void AbortHandler()
            {
                cts.Cancel();
                aborted = true;
            }

            ProgressBox.current.onAbort += AbortHandler;

            try
            {
                await method.ImportSetAsync(setInfo, parts, replacementDict, cts.Token, progressUpdate);

                // An aborted import creates no success dialog.
                if (aborted)
                {
                    return;
                }

                _importSuccessControllerFactory.Create(setInfo.SetNumber);
            }
            finally
            {
                // Inside finally, so the abort handler is detached and the box is completed with
                // this key even if the method throws.
                ProgressBox.current.onAbort -= AbortHandler;
                ProgressBox.current.Complete(k_ProgressBoxKey);
            }
        }

        private void UpdateExportProgress(BasicProgressData progressData)
        {
            // Skips the update if no box exists.
            if (ProgressBox.current == null)
            {
                return;
            }

            // Sets the bar from the reported value and total; text, when present and not blank,
            // replaces the info line.
            ProgressBox.current.setProgressInfo(progressData.ProgressValue, progressData.Total);

            if (!string.IsNullOrWhiteSpace(progressData.Text))
            {
                ProgressBox.current.setProgressInfo(progressData.Text);
            }
        }
    }
}
