/*
 * Builds replacement suggestions for parts a set is missing, using the similar-items service, the
 * part mapping and locally stored custom parts. GetPartReplacementOptionsAsync sends one batch
 * request for all missing parts and waits for the custom-part cache. For each part it then
 * collects a direct custom-part match plus tasks that add similar items and the unpatterned base
 * part; these tasks append to a locked shared list and are all awaited before returning. The
 * custom-part cache loads once per service through a stored task and is reused by later calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using NUnit.Framework;
using Script.Supports;
using Studio.Application.Mapping;
using Studio.Application.Services;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using UnityEngine;

namespace Script.Services.LEGOSetImport
{
    /// <summary>
    /// One result per missing part: the suggestions found for it and a copy of every custom part
    /// recolored to that part's colors.
    /// </summary>
    public struct PartReplacementList
    {
        public IReadOnlyList<PartReplacementOption> SuggestedParts { get; set; }
        public IReadOnlyList<PartReplacementOption> AllCustomParts { get; set; }
    }

    /// <summary>
    /// Value type, so each copy taken from the cache can have its preview colors changed without
    /// altering the cached entry. Equality and hash cover all six properties.
    /// </summary>
    public struct PartReplacementOption : IEquatable<PartReplacementOption>
    {
        private const string k_ImageURLFormat = "{0}/PN/{1}/{2}.png";
        private const string k_ImageURLForCustomPartsFormat = "CustomParts://LDrawPartName={0}&LDrawColorCode={1}";
        private const string k_CatalogURLFormat = "{0}?P={1}";

        public string LDrawFileName { get; set; }
        public int LDrawColorCodeForPreview { get; set; }

        public string PriviNexItemNumber { get; set; }
        public int BLColorIDForPreview { get; set; }

        public string Description { get; set; }

        public bool IsCustomPart { get; set; }

        public string GetImageURL(string baseUrl)
        {
            if (IsCustomPart)
            {
                return string.Format(k_ImageURLForCustomPartsFormat, LDrawFileName, LDrawColorCodeForPreview);
            }

            if (!string.IsNullOrEmpty(PriviNexItemNumber) && BLColorIDForPreview != 0)
                return string.Format(k_ImageURLFormat, baseUrl, BLColorIDForPreview, PriviNexItemNumber);

            return string.Empty;
        }

        /// <summary>
        /// Gives '{baseUrl}?P={item}' when an item number is set, and an empty string otherwise,
        /// which covers custom parts that had no meta info.
        /// </summary>
        public string GetCatalogURL(string baseUrl)
        {
            if (!string.IsNullOrEmpty(PriviNexItemNumber))
                return string.Format(k_CatalogURLFormat, baseUrl, PriviNexItemNumber);

            return string.Empty;
        }

        public bool Equals(PartReplacementOption other)
        {
            return LDrawFileName == other.LDrawFileName 
                   && LDrawColorCodeForPreview == other.LDrawColorCodeForPreview
                   && PriviNexItemNumber == other.PriviNexItemNumber
                   && BLColorIDForPreview == other.BLColorIDForPreview
                   && Description == other.Description
                   && IsCustomPart == other.IsCustomPart;
        }

        public override bool Equals(object obj)
        {
            return obj is PartReplacementOption other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(LDrawFileName, LDrawColorCodeForPreview, PriviNexItemNumber, BLColorIDForPreview, 
                Description, IsCustomPart);
        }

        public override string ToString()
        {
            // Serializes the public properties to JSON, so the text shows every field.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
    
    public class PartReplacementService : IPartReplacementService
    {
        /// <summary>
        /// Maps an item number to the index of its custom part in _customPartsData. Both fields
        /// stay null until LoadCustomParts finishes and are then assigned together.
        /// </summary>
        private Dictionary<string, int> _blItemNumberToCustomPartDataIndex;
        private List<PartReplacementOption> _customPartsData;

        private readonly IItemInfoAPI _itemInfoAPI;
        private readonly IPartInfoService _partInfoMapper;
        private readonly ICustomPartService _customPartService;
        private readonly IBrickMetaInfoService _brickMetaInfoManager;
        private readonly IColorLibrary _colorLibrary;

        public int DefaultFallbackColor { get; }
        /// <summary>
        /// BL color id used as the preview color of every cached custom part entry.
        /// </summary>
        public int DefaultCustomPartColor { get; } = 1;

        /// <summary>
        /// Holds the single load, so overlapping calls await the same work instead of starting a
        /// second load.
        /// </summary>
        private Task _loadCustomPartsTask;
        
        public PartReplacementService(IItemInfoAPI itemInfoAPI, IPartInfoService partInfoMapper, 
            ICustomPartService customPartService, IBrickMetaInfoService brickMetaInfoManager,
            IColorLibrary colorLibrary)
        {
            _itemInfoAPI = itemInfoAPI;
            _partInfoMapper = partInfoMapper;
            _customPartService = customPartService;
            _brickMetaInfoManager = brickMetaInfoManager;
            _colorLibrary = colorLibrary;
        }

        public async UniTask<PartReplacementList[]> GetPartReplacementOptionsAsync(
            IReadOnlyList<LEGOSetPartInfo> missingItems, CancellationToken cancellationToken)
        {
            // Throws before any network call if an item lacks an item number, so request.Items
            // matches missingItems index by index.
            ItemIDsBatchQueryDTO request = GetItemRequestArray(missingItems);

            var response = await _itemInfoAPI.PostBatchSimilarItemsQueryAsync(request, cancellationToken);
            // A failed status is only logged. If Data is then null, the similar-items list is
            // empty, and suggestions come only from custom parts and pattern stripping.
            if (!response.StatusCodeIsOk)
            {
                Debug.LogError($"Failed to get similar items: Status code {response.StatusCode}");
            }
            
            var similarItems = response.Data?.Items ?? new List<SimilarItemsDTO>();

            var results = new PartReplacementList[missingItems.Count];

            // This must finish before the loop, because the custom-part lookups read the cache
            // fields and would hit null otherwise.
            await GetCachedCustomPartsList();
            var replacementOptionTasks = new List<UniTask>();
            for (int i = 0; i < request.Items.Count && i < results.Length; i++)
            {
                var itemInfo = missingItems[i];
                var itemRequest = request.Items[i];

                // The list is stored in the result now but is still filled by the queued tasks,
                // which is why all of them are awaited before returning.
                var suggestedOptions = GetSuggestedReplacementOptions(itemInfo, similarItems, itemRequest, replacementOptionTasks,
                    cancellationToken);

                results[i].SuggestedParts = suggestedOptions;
                results[i].AllCustomParts = GetCustomPartsDataForMissingPart(itemInfo);
            }

            await UniTask.WhenAll(replacementOptionTasks);
            // Cancellation is checked only after every task has finished, so a cancelled call
            // throws instead of returning the lists.
            cancellationToken.ThrowIfCancellationRequested();

            return results;
        }

        private List<PartReplacementOption> GetCustomPartsDataForMissingPart(LEGOSetPartInfo missingItem)
        {
            var result = new List<PartReplacementOption>();
            // Every cached custom part is offered for every missing part, each as a copy carrying
            // that part's BL and LDraw preview colors.
            for (int i = 0; i < _customPartsData.Count; i++)
            {
                var newOption = _customPartsData[i];
                newOption.BLColorIDForPreview = missingItem.BLColorID;
                newOption.LDrawColorCodeForPreview = missingItem.LDrawColorID;
                result.Add(newOption);
            }

            return result;
        }

        private static ItemIDsBatchQueryDTO GetItemRequestArray(IReadOnlyList<LEGOSetPartInfo> missingItems)
        {
            var itemIDs = new List<ItemIDDTO>(); 
            foreach (var item in missingItems)
            {
                if (string.IsNullOrEmpty(item.BLItemNumber))
                {
                    throw new StudioWebServiceException($"Item {item} has no BLItemNumber.");
                }
                
                // The item type is converted to the BFF enum, so response lists can later be
                // matched on both number and type.
                itemIDs.Add(new ItemIDDTO(item.ItemType.ToBFFItemType(), item.BLItemNumber));
            }
            
            return new ItemIDsBatchQueryDTO(itemIDs);
        }

        private List<PartReplacementOption> GetSuggestedReplacementOptions(LEGOSetPartInfo missingItem, 
            List<SimilarItemsDTO> relationshipLists, ItemIDDTO itemRequest, List<UniTask> outTasks, 
            CancellationToken cancellationToken)
        {
            var results = new List<PartReplacementOption>();

            // An exact custom-part match is added first and synchronously, ahead of any entries
            // the tasks append.
            if (TryGetCustomPartForBLItemNo(missingItem.BLItemNumber, out var customPartData, missingItem.BLColorID))
            {
                results.Add(customPartData);
            }
            
            if (TryGetSimilarItems(relationshipLists, itemRequest, out var similarItemLists))
            {
                outTasks.Add(GetReplacementOptionsFromRelationshipList(missingItem, similarItemLists, results, cancellationToken));
            }
            
            // The pattern-part task is queued for every item and returns at once when the number
            // has no 'p'.
            outTasks.Add(GetReplacementOptionFromPatternPart(missingItem, results, cancellationToken));

            return results;
        }

        private async UniTask GetReplacementOptionFromPatternPart(LEGOSetPartInfo missingItem, 
            List<PartReplacementOption> results, CancellationToken cancellationToken)
        {
            if (!LEGOSetUtility.TryGetNonPatternBLItemNo(
                    missingItem.BLItemNumber, out var baseItemNo)) 
                return;
            
            // For example, 'ab12p01' becomes 'ab12'. If that base maps to an official part, it is
            // offered in the missing part's colors.
            var partInfo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(baseItemNo);
            if (partInfo == null || !partInfo.IsOfficialPart)
            {
                // When one of these three base numbers lacks an official mapping, the '3626'
                // mapping is used instead. The NUnit assertion throws if that lookup returns null.
                if (baseItemNo == "3626a" ||
                    baseItemNo == "3626b" ||
                    baseItemNo == "3626c")
                {
                    partInfo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo("3626");
                    Assert.IsNotNull(partInfo);
                }
                else
                {
                    // Other unmapped bases fall back to a cached custom part with the same number.
                    // If there is none, nothing is added.
                    if (TryGetCustomPartForBLItemNo(baseItemNo, out var customPartData, missingItem.BLColorID))
                    {
                        // Locked because several tasks append to the same list.
                        lock (results)
                        {
                            results.Add(customPartData);
                        }
                    }
                    return;
                }
            }
            
            lock (results)
            {
                results.Add(new PartReplacementOption
                {
                    PriviNexItemNumber = partInfo.BLItemNo,
                    LDrawFileName = partInfo.LDrawItemNo,
                    Description = partInfo.Description,
                    BLColorIDForPreview = missingItem.BLColorID,
                    LDrawColorCodeForPreview = missingItem.LDrawColorID,
                    IsCustomPart = false
                });
            }
        }

        private async UniTask GetReplacementOptionsFromRelationshipList(LEGOSetPartInfo missingItem, 
            SimilarItemsDTO relationshipList, List<PartReplacementOption> results,
            CancellationToken cancellationToken)
        {
            // The four relationship kinds are awaited one after another, so their entries are
            // appended in this fixed order.
            await GetReplacementOptionsFromRelationshipTypeList(missingItem, relationshipList.SimilarPartsWithSimilarMolds, results, cancellationToken);
            await GetReplacementOptionsFromRelationshipTypeList(missingItem, relationshipList.SimilarPartsWithDifferentMolds, results, cancellationToken);
            await GetReplacementOptionsFromRelationshipTypeList(missingItem, relationshipList.SimilarAssembliesWithDifferentColors, results, cancellationToken);
            await GetReplacementOptionsFromRelationshipTypeList(missingItem, relationshipList.SameItemsWithSimilarPatterns, results, cancellationToken);
        }

        private async UniTask GetReplacementOptionsFromRelationshipTypeList(LEGOSetPartInfo missingItem, 
            [CanBeNull] List<SimilarItemEntryDTO> typeList, List<PartReplacementOption> results,
            CancellationToken cancellationToken)
        {
            if (typeList == null) 
                return;
            
            foreach (var entry in typeList)
            {
                // An entry with an official LDraw file uses it directly. Otherwise a cached custom
                // part with the same number supplies the file and marks the option as custom.
                // Entries with neither are skipped.
                var partInfo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(entry.ItemNumber);
                
                var ldrawItemNo = partInfo is { IsOfficialPart: true } 
                    ? partInfo.LDrawItemNo 
                    : null;
                
                var isCustomPart = false;
                if (string.IsNullOrEmpty(ldrawItemNo))
                {
                    // No official equivalent, switch to custom part
                    if (!TryGetCustomPartForBLItemNo(entry.ItemNumber, out var customPartData))
                    {
                        continue;
                    }
                    // Only the file name is taken from the custom part. Number, name and preview
                    // colors come from the entry and the missing part, so the lookup's default
                    // color 0 is never used.
                    ldrawItemNo = customPartData.LDrawFileName;
                    isCustomPart = true;
                }
                
                lock (results)
                {
                    results.Add(new PartReplacementOption
                    {
                        PriviNexItemNumber = entry.ItemNumber,
                        LDrawFileName = ldrawItemNo,
                        Description = entry.Name,
                        BLColorIDForPreview = missingItem.BLColorID,
                        LDrawColorCodeForPreview = missingItem.LDrawColorID,
                        IsCustomPart = isCustomPart,
                    });
                }
            }
        }
        
        private static bool TryGetSimilarItems(List<SimilarItemsDTO> resultLists, ItemIDDTO request,
            out SimilarItemsDTO result)
        {
            // The first list whose item number and item type both equal the request wins. With no
            // match, the output is null.
            for (int i = 0; i < resultLists.Count; i++)
            {
                var list = resultLists[i];
                if (list.ItemNumber != request.ItemNumber)
                    continue;
                
                if (list.ItemType != request.ItemType)
                    continue;
                
                result = list;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// The preview color defaults to 0 when none is given. The LDraw code is looked up from the
        /// PriviNex color.
        /// </summary>
        private bool TryGetCustomPartForBLItemNo(string blItemNo, out PartReplacementOption customPart, int color = 0)
        {
            // Requires the custom-part cache to be loaded. The entry is copied out of the list, so
            // the color changes below affect only the returned value.
            if (_blItemNumberToCustomPartDataIndex.TryGetValue(blItemNo, out var customPartIndex))
            {
                customPart = _customPartsData[customPartIndex];
                customPart.BLColorIDForPreview = color;
                customPart.LDrawColorCodeForPreview = _colorLibrary.GetLDrawColorCodeFromBLId(color);
                return true;
            }

            customPart = default;
            return false;
        }

        private async UniTask<List<PartReplacementOption>> GetCachedCustomPartsList()
        {
            // The cache check uses _customPartsData. The first caller creates the load task, and
            // every later caller awaits that same task until the data is set.
            if (_customPartsData == null)
            {
                if (_loadCustomPartsTask == null)
                    _loadCustomPartsTask = LoadCustomParts();

                await _loadCustomPartsTask;
            }

            return _customPartsData;
        }

        private async Task LoadCustomParts()
        {
            var customPartsData = new List<PartReplacementOption>();
            var blItemNumberToCustomPartIndex = new Dictionary<string, int>();
            var customPartPathList = _customPartService.GetCustomPartsPathList();

            // Load all headers in parallel to speed up loading
            var readHeaderTasks = new UniTask<LDrawModel>[customPartPathList.Count];
            // All header reads start before any is awaited, and WhenAll returns the models in path
            // order, so index i later pairs each model with its path.
            for (int i = 0; i < customPartPathList.Count; i++)
            {
                readHeaderTasks[i] = _customPartService.ReadCustomPartHeaderAsync(customPartPathList[i]);
            }

            var modelsWithHeaderInformation = await UniTask.WhenAll(readHeaderTasks);

            // Wait for brick meta infos to load so an entry can be set up properly
            var waitForBrickMetaInfoTasks = new List<UniTask>();
            foreach (var customPart in modelsWithHeaderInformation)
            {
                var blItemNo = customPart.ModelNameWOExt;
                // Polls until each part's meta info is loaded, so that GetMetaInfo below reads
                // loaded data.
                waitForBrickMetaInfoTasks.Add(UniTask.WaitUntil(() =>
                    _brickMetaInfoManager.IsBrickMetaInfoLoaded(blItemNo)));
            }

            await UniTask.WhenAll(waitForBrickMetaInfoTasks);

            // Add to replacement options lists
            for (var i = 0; i < modelsWithHeaderInformation.Length; i++)
            {
                var model = modelsWithHeaderInformation[i];
                var blItemNo = model.ModelNameWOExt;
                
                // Allow multiple customparts per blItemNo to be present, but override CustomBLItemNo-specified ones.
                if (!blItemNumberToCustomPartIndex.ContainsKey(blItemNo) || !string.IsNullOrEmpty(model.CustomBLItemNo))
                {
                    // For three models named 'ab12' where only the third has CustomBLItemNo, the
                    // key ends up pointing at the third. If none has it, the first stays. Every
                    // model is still added to the list.
                    blItemNumberToCustomPartIndex[blItemNo] = customPartsData.Count;
                }

                var partInfo = _brickMetaInfoManager.GetMetaInfo(blItemNo);
                var blColorId = DefaultCustomPartColor;
                var ldrawColorCode = _colorLibrary.GetLDrawColorCodeFromBLId(blColorId);
                // The item number is left empty when no meta info exists, which makes
                // GetCatalogURL return empty for that part. Preview colors start at
                // DefaultCustomPartColor.
                var newData = new PartReplacementOption
                {
                    LDrawFileName = Path.GetFileName(customPartPathList[i]),
                    Description = model.Description,
                    PriviNexItemNumber = partInfo != null ? blItemNo : string.Empty,
                    BLColorIDForPreview = blColorId,
                    LDrawColorCodeForPreview = ldrawColorCode,
                    IsCustomPart = true,
                };
                
                customPartsData.Add(newData);
            }

            // The fields are assigned only after the list and the map are complete.
            _customPartsData = customPartsData;
            _blItemNumberToCustomPartDataIndex = blItemNumberToCustomPartIndex;
        }
    }
}
