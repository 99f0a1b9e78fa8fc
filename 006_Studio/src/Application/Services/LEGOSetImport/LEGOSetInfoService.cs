/*
 * Builds set data for an import flow from two remote APIs and local lookups. Image URLs are
 * formatted from a configured base URL, and box dimensions come from one batched meta-info query.
 * Instruction file lists are fetched for the digit part of a set number and mapped to data-model
 * objects. Both inventory methods walk the same LEGOSetUtility.EnumerateInventory sequence:
 * FlattenInventory merges entries into one record per item, type and color and enriches the first
 * one it sees, while GetFlattenedPartCountForInventory only sums quantities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using RestSharp;
using Studio.Application.Configuration.ExternalLinks;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.Application.Services.Backend;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.LEGOAPI;
using Studio.LEGOAPI.Models;

namespace Studio.Application.Services.LEGOSetImport
{
    public class LEGOSetInfoService : ILEGOSetInfoService
    {
        /// <summary>
        /// Composite format strings filled by string.Format, where {0} is the base URL from the
        /// external-links service and the other slots take the item number and color id in the
        /// order each call passes them. For example, PartImageURLTemplate with base "B", color 5
        /// and item "3001" gives "B/PN/5/3001.png", and PartCatalogURLTemplate with the same values
        /// gives "B?P=3001&amp;C=5".
        /// </summary>
        public const string MinifigureCatalogURLTemplate = "{0}?M={1}";
        public const string MinifigureImageURLTemplate = "{0}/MN/0/{1}.png";
        public const string PartCatalogURLTemplate = "{0}?P={1}&C={2}";
        public const string PartImageURLTemplate = "{0}/PN/{1}/{2}.png";
        public const string SetImageURLTemplate = "{0}/SN/0/{1}.png";
        public const string BoxImageURLTemplate = "{0}/ON/0/{1}.png";
        public const string InstructionImageURLTemplate = "{0}/IN/0/{1}.png";
        /// <summary>
        /// Marker looked for in raw item names to set IsUndetermined; the check runs before HTML
        /// decoding, so it matches the name as received.
        /// </summary>
        public const string UndeterminedPartSubString = "Undetermined Type";
        
        private readonly IItemInfoAPI _itemInfoAPI;
        private readonly IBuildingInstructionAPI _buildingInstructionAPI;
        private readonly IColorLibrary _colorLibrary;
        /// <summary>
        /// Used both for the LDraw mapping lookup in FlattenInventory and as an argument to the
        /// inventory enumeration.
        /// </summary>
        private readonly IPartInfoService _partInfoMapper;
        private readonly IExternalLinksService _externalLinksService;

        public LEGOSetInfoService(IItemInfoAPI itemInfoAPI, IBuildingInstructionAPI buildingInstructionAPI, 
            IColorLibrary colorLibrary, IPartInfoService partInfoMapper, IExternalLinksService externalLinksService)
        {
            _itemInfoAPI = itemInfoAPI;
            _buildingInstructionAPI = buildingInstructionAPI;
            _colorLibrary = colorLibrary;
            _partInfoMapper = partInfoMapper;
            _externalLinksService = externalLinksService;
        }
        
        /// <summary>
        /// Makes no network call: the URLs are computed synchronously, wrapped in a completed
        /// UniTask, and the token is not consulted. It throws when the image base URL is missing,
        /// so callers get an error instead of URLs built on an empty base.
        /// </summary>
        public UniTask<LEGOSetImages> GetSetImagesAsync(string setNumber, CancellationToken cancellationToken)
        {
            if (!_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_ItemImageURL, out var setImageUrlTemplate))
            {
                throw new StudioWebServiceException("PriviNex Item Image URL not found in external links.");
            }

            return UniTask.FromResult(new LEGOSetImages()
            {
                SetNumber = setNumber,
                MainImageURL = string.Format(SetImageURLTemplate, setImageUrlTemplate, setNumber),
                InstructionImageURL = string.Format(InstructionImageURLTemplate, setImageUrlTemplate, setNumber),
                BoxImageURL = string.Format(BoxImageURLTemplate, setImageUrlTemplate, setNumber)
            });
        }

        public async UniTask<LEGOSetPhysicalInfo[]> GetSetPhysicalInfoAsync(string[] setNumbers, CancellationToken cancellationToken)
        {
            // One SET-typed id per requested number, kept in input order, so the whole batch costs
            // a single request.
            List<ItemIDDTO> itemIDs = new List<ItemIDDTO>();
            foreach (string setNumber in setNumbers)
            {
                itemIDs.Add(new ItemIDDTO(ItemTypeDTO.SET, setNumber));
            }

            var response = await _itemInfoAPI.PostBatchMetaInfoQueryAsync(new ItemIDsBatchQueryDTO(itemIDs), cancellationToken);

            // Checked after the await, so a cancellation that arrives while the request is in
            // flight surfaces as TaskCanceledException instead of returning data.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // A count mismatch fails the whole batch. The message lists each requested number that
            // has no matching ItemNumber in the response, and when the response carries no item
            // list at all, every requested number is listed.
            if (!response.StatusCodeIsOk || response.Data.Items.Count != setNumbers.Length)
            {
                throw new StudioWebServiceException($"Physical info for sets {string.Join(",", setNumbers.Where(s => response.Data?.Items?.Any(i => i.ItemNumber == s) != true))} not found in PriviNex database.");
            }

            // Entries follow the order of the response items, not of setNumbers, so callers should
            // match them by SetNumber.
            LEGOSetPhysicalInfo[] resultsList = new LEGOSetPhysicalInfo[response.Data.Items.Count];
            
            for (int i = 0; i < response.Data.Items.Count; i++)
            {
                var itemInfo = response.Data.Items[i];
    
                resultsList[i] = new LEGOSetPhysicalInfo
                {
                    SetNumber = itemInfo.ItemNumber,
                    BoxWeight = itemInfo.Weight,
                    BoxWidth = itemInfo.BoxWidth,
                    BoxHeight = itemInfo.BoxHeight,
                    BoxLength = itemInfo.BoxLength
                };
            }

            return resultsList;
        }
        
        public async UniTask<IReadOnlyList<LEGOSetInstructionFile>> GetBuildingInstructionsAsync(string setNumber, CancellationToken cancellationToken)
        {
            // Only the digit part is sent to the API and the suffix is discarded, so set numbers
            // that differ only in suffix request the same instruction files.
            if (!LEGOSetUtility.SplitSetNumber(setNumber, out string setNumberOnlyDigits, out string suffix))
            {
                throw new ArgumentException($"Invalid set number", nameof(setNumber));
            }
            
            List<BuildingInstructionFile> buildingInstructionFileInfoList = await _buildingInstructionAPI.GetBuildingInstructionFileInfo(setNumberOnlyDigits);

            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }
            
            // When the API returns null, the method returns null rather than an empty list.
            var result = buildingInstructionFileInfoList?.ConvertAll(BFFModelExtension.MapToDataModel);
            return result;
        }
        
                /// <summary>
                /// Later entries with an already-seen key only add their quantity. The name, links,
                /// sticker flag and mappings therefore come from the first occurrence, and the
                /// enrichment lookups run once per distinct key. Results are taken from the
                /// dictionary's values, so no particular order is promised.
                /// </summary>
                public IReadOnlyList<LEGOSetPartInfo> FlattenInventory(InventoryItem inventory,
                    LEGOSetPartOutOptions options)
                {
                    Dictionary<string, LEGOSetPartInfo> quantityPerPartListIndividualized = new Dictionary<string, LEGOSetPartInfo>();
                    foreach (LEGOSetEnumerationResult enumerationResult in LEGOSetUtility.EnumerateInventory(inventory,
                        options, _partInfoMapper))
                    {
                        InventoryEntryVariant entry = enumerationResult.Item;
                        int colorRebrickableID = enumerationResult.FinalColorId;
                        // For example, item "3001" in color 5 gives "3001:<type letter>:5". The
                        // same part in two colors stays separate, while repeats of one part in one
                        // color merge.
                        string key = $"{entry.Item.ItemNumber}:{entry.Item.ItemType.Letter(false)}:{colorRebrickableID}";
                        
                        if (quantityPerPartListIndividualized.TryGetValue(key, out LEGOSetPartInfo existingpartInfo))
                        {
                            existingpartInfo.Quantity += enumerationResult.TotalQuantity;
                        }
                        else
                        {
                            PartInfo partInfo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(entry.Item.ItemNumber);
                            // The LDraw number is kept only when the first mapping exists and is
                            // an official part; otherwise it is null.
                            string ldrawPartNumber = partInfo is { IsOfficialPart: true } ? partInfo.LDrawItemNo : null;
                            // A negative code means no LDraw color was found. In that case color
                            // stays null, ColorName is null, and LDrawColorID keeps the negative
                            // value.
                            int colorCode = _colorLibrary.GetLDrawColorCodeFromBLId(colorRebrickableID);
                            StudioColor color = colorCode >= 0 
                                ? _colorLibrary.GetStudioColorForLDrawCode(colorCode) 
                                : null;
                            var totalQuantity = enumerationResult.TotalQuantity;

                            // The success flags are ignored here, and both templates are fetched
                            // again for each new key.
                            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_ItemImageURL, out string itemImageURLTemplate);
                            // Minifigure image and catalog URLs use only the item number; every
                            // other type also embeds the color id.
                            var itemImageURL = entry.Item.ItemType == ItemType.Minifig
                                ? string.Format(MinifigureImageURLTemplate, itemImageURLTemplate, entry.Item.ItemNumber)
                                : string.Format(PartImageURLTemplate, itemImageURLTemplate, colorRebrickableID, entry.Item.ItemNumber);
                   
                            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_Catalog_PartCatalogURL, out string partCatalogURLTemplate);
                            var catalogURL = entry.Item.ItemType == ItemType.Minifig
                                ? string.Format(MinifigureCatalogURLTemplate, partCatalogURLTemplate, entry.Item.ItemNumber)
                                : string.Format(PartCatalogURLTemplate, partCatalogURLTemplate, entry.Item.ItemNumber, colorRebrickableID);
                            
                            bool isUndetermined = entry.Item.ItemName.Contains(UndeterminedPartSubString);
                            // HTML entities in the received name are decoded for display.
                            string itemName = RestSharp.Contrib.HttpEncoder.HtmlDecode(entry.Item.ItemName);

                            quantityPerPartListIndividualized.Add(key, new LEGOSetPartInfo()
                            {
                                BLItemNumber = entry.Item.ItemNumber,
                                LDrawItemNumber = ldrawPartNumber,
                                PartDescription = itemName,
                                ItemType = entry.Item.ItemType,
                                IsSticker = enumerationResult.IsSticker,
                                ColorName = color?.ColorName,
                                BLColorID = colorRebrickableID,
                                LDrawColorID = colorCode,
                                Quantity = totalQuantity,
                                ImageURL = itemImageURL,
                                CatalogURL = catalogURL,
                                IsUndetermined = isUndetermined
                            });
                        }
                    }
            
                    return quantityPerPartListIndividualized.Values.ToArray();
                }
                
                /// <summary>
                /// Adds up the same enumeration that FlattenInventory walks, without grouping or
                /// lookups. For the same inventory and options, it matches the sum of Quantity over
                /// FlattenInventory's output as long as the enumeration yields the same results
                /// both times.
                /// </summary>
                public int GetFlattenedPartCountForInventory(InventoryItem inventory,
                    LEGOSetPartOutOptions options)
                {
                    int result = 0;
                    foreach (LEGOSetEnumerationResult enumerationResult in LEGOSetUtility.EnumerateInventory(inventory,
                        options, _partInfoMapper))
                    {
                        result += enumerationResult.TotalQuantity;
                    }

                    return result;
                }
    }
}
