/*
 * Answers set lookups by three routes: image URLs are formatted locally from templates and a base
 * URL from the links service, box dimensions come from one batched item meta-info query, and
 * instruction files come from the instruction API after the set number is split. FlattenInventory
 * walks the inventory enumeration and merges entries that share item number, type and final colour
 * into one LEGOSetPartInfo whose quantity accumulates; colour names, LDraw numbers and URLs are
 * filled on first sight. GetFlattenedPartCountForInventory walks the same enumeration and only
 * sums quantities, so for equal inputs it matches the summed Quantity of the flattened list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using RestSharp.Contrib;
using Script.Services.Info;
using Studio.Application.Mapping;
using Studio.Application.Services;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;
using Studio.LEGOAPI;
using Studio.LEGOAPI.Models;
using StudioColor = Studio.DataModel.Info.StudioColor;

namespace Script.Services.LEGOSetImport
{
    /// <summary>
    /// Turns set numbers into image URLs, box sizes, instruction files and a flattened part list;
    /// the PriviNex image and catalogue base URLs come from the external links service.
    /// </summary>
    [UsedImplicitly]
    public class LEGOSetInfoService : ILEGOSetInfoService
    {
        /// <summary>
        /// Only the batched meta-info query in GetSetPhysicalInfoAsync uses this API.
        /// </summary>
        private readonly IItemInfoAPI _itemInfoAPI;
        private readonly IBuildingInstructionAPI _buildingInstructionAPI;
        private readonly IColorLibrary _colorLibrary;
        /// <summary>
        /// Serves both as the mapper handed to the inventory enumeration and as the source of
        /// BL-to-LDraw part number mappings.
        /// </summary>
        private readonly IPartInfoService _partInfoMapper;
        private readonly IExternalLinksService _externalLinksService;

        public LEGOSetInfoService(
            IItemInfoAPI itemInfoAPI,
            IBuildingInstructionAPI buildingInstructionAPI,
            IColorLibrary colorLibrary,
            IPartInfoService partInfoMapper,
            IExternalLinksService externalLinksService)
        {
            _itemInfoAPI = itemInfoAPI;
            _buildingInstructionAPI = buildingInstructionAPI;
            _colorLibrary = colorLibrary;
            _partInfoMapper = partInfoMapper;
            _externalLinksService = externalLinksService;
        }

        #region Image URL Templates
        // s = catalog page url, item no
        public const string MinifigureCatalogURLTemplate = "{0}?M={1}";

        // s = BLImageURL
        public const string MinifigureImageURLTemplate = "{0}/MN/0/{1}.png";

        // s = catalog page url, item, color
        public const string PartCatalogURLTemplate = "{0}?P={1}&C={2}";

        // s = url, BL color id, item no
        public const string PartImageURLTemplate = "{0}/PN/{1}/{2}.png";

        // s = url, set id
        public const string SetImageURLTemplate = "{0}/SN/0/{1}.png";

        // s = url, set id
        public const string BoxImageURLTemplate = "{0}/ON/0/{1}.png";

        /// <summary>
        /// Filled like the set and box templates: image base URL first, then set number.
        /// </summary>
        public const string InstructionImageURLTemplate = "{0}/IN/0/{1}.png";
        #endregion

        #region Naming Templates
        // Only refers to the specific string found within the names of parts whose type is undetermined
        public const string UndeterminedPartSubString = "Undetermined Type";
        #endregion

        /// <summary>
        /// Builds all three URLs from one base URL without any request, and a missing base link
        /// throws before anything is formatted. For example, base B and set S give B/SN/0/S.png,
        /// B/IN/0/S.png and B/ON/0/S.png.
        /// </summary>
        public UniTask<LEGOSetImages> GetSetImagesAsync(string setNumber, CancellationToken cancellationToken)
        {
            if (!_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_ItemImageURL, out var imageURL))
            {
                throw new StudioWebServiceException("PriviNex Item Image URL not found in external links.");
            }

            var images = new LEGOSetImages
            {
                SetNumber = setNumber,
                MainImageURL = string.Format(SetImageURLTemplate, imageURL, setNumber),
                InstructionImageURL = string.Format(InstructionImageURLTemplate, imageURL, setNumber),
                BoxImageURL = string.Format(BoxImageURLTemplate, imageURL, setNumber),
            };

            // The result is already complete when returned, so awaiting it does not yield.
            return UniTask.FromResult(images);
        }

        public async UniTask<LEGOSetPhysicalInfo[]> GetSetPhysicalInfoAsync(
            string[] setNumbers,
            CancellationToken cancellationToken)
        {
            // Every set number becomes a Set-typed ID, so one request covers the whole array.
            var itemIDs = new List<ItemIDDTO>();
            foreach (var setNumber in setNumbers)
            {
                itemIDs.Add(new ItemIDDTO(ItemTypeDTO.Set, setNumber));
            }

            var response = await _itemInfoAPI.PostBatchMetaInfoQueryAsync(new ItemIDsBatchQueryDTO(itemIDs), cancellationToken);
            // The token is checked only after the request returns; a cancelled call throws instead
            // of returning data.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // Any missing set fails the whole call rather than returning a partial array. The
            // message names each requested number absent from the response, e.g. asking for A and
            // B when only A comes back names B.
            if (!response.StatusCodeIsOk || response.Data.Items.Count != setNumbers.Length)
            {
                throw new StudioWebServiceException(
                    "Physical info for sets "
                    + string.Join(",", setNumbers.Where(s => response.Data?.Items?.Any(i => i.ItemNumber == s) != true))
                    + " not found in PriviNex database.");
            }

            // Results follow the response order, which the code does not match back to the order
            // of the input array.
            var returnInfo = new LEGOSetPhysicalInfo[response.Data.Items.Count];
            for (var i = 0; i < response.Data.Items.Count; i++)
            {
                var data = response.Data.Items[i];
                returnInfo[i] = new LEGOSetPhysicalInfo
                {
                    SetNumber = data.ItemNumber,
                    BoxWeight = data.Weight,
                    BoxWidth = data.BoxWidth,
                    BoxHeight = data.BoxHeight,
                    BoxLength = data.BoxLength
                };
            }

            return returnInfo;
        }

        public async UniTask<IReadOnlyList<BuildingInstructionFile>> GetBuildingInstructionsAsync(
            string setNumber,
            CancellationToken cancellationToken)
        {
            // Only the first output of the split is sent to the instruction API; the second is
            // discarded.
            if (!LEGOSetUtility.SplitSetNumber(setNumber, out var setId, out _))
            {
                throw new ArgumentException("Invalid set number", nameof(setNumber));
            }

            // The token is not passed on, so cancellation is noticed only once this call
            // completes.
            var result = await _buildingInstructionAPI.GetBuildingInstructionFileInfo(setId);
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            return result;
        }

        public IReadOnlyList<LEGOSetPartInfo> FlattenInventory(
            InventoryItem inventory,
            LEGOSetPartOutOptions options)
        {
            // Keyed by item number, type letter and final colour, so the same part in one colour
            // reached from several places in the inventory collapses into a single entry.
            var partsMap = new Dictionary<string, LEGOSetPartInfo>();
            foreach (var r in LEGOSetUtility.EnumerateInventory(inventory, options, _partInfoMapper))
            {
                var item = r.Item;
                var variantColor = r.FinalColorId;
                var key = $"{item.Item.ItemNumber}:{item.Item.ItemType.Letter()}:{variantColor}";
                // LEGOSetPartInfo is a class, so adding to the stored instance updates the map
                // entry in place; descriptive fields stay as set by the first occurrence.
                if (partsMap.TryGetValue(key, out var existing))
                {
                    existing.Quantity += r.TotalQuantity;
                    continue;
                }

                var mappingInfo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(item.Item.ItemNumber);
                // Unofficial mappings and items with no mapping both leave LDrawItemNumber null.
                var ldrawItemNo = mappingInfo is { IsOfficialPart: true } ? mappingInfo.LDrawItemNo : null;
                var ldrawColor = _colorLibrary.GetLDrawColorCodeFromBLId(variantColor);
                // A negative LDraw code means no colour mapping, so ColorName stays null while
                // BLColorID still holds the PriviNex colour.
                var blColor = ldrawColor >= 0 ? _colorLibrary.GetStudioColorForLDrawCode(ldrawColor) : null;
                var quantity = r.TotalQuantity;

                _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_ItemImageURL, out var imageURL);

                // Minifigures use a colourless image path; other items embed the colour, e.g. base
                // B, colour 5 and item 3001 give B/PN/5/3001.png.
                var imageUrl = item.Item.ItemType == ItemType.Minifig
                    ? string.Format(MinifigureImageURLTemplate, imageURL, item.Item.ItemNumber)
                    : string.Format(PartImageURLTemplate, imageURL, variantColor, item.Item.ItemNumber);

                _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_Catalog_PartCatalogURL, out var catalogURL);
                // The part catalogue template takes item before colour, the reverse of the image
                // template's argument order, e.g. base C gives C?P=3001&C=5.
                var catalogUrl = item.Item.ItemType == ItemType.Minifig
                    ? string.Format(MinifigureCatalogURLTemplate, catalogURL, item.Item.ItemNumber)
                    : string.Format(PartCatalogURLTemplate, catalogURL, item.Item.ItemNumber, variantColor);

                // Checked on the raw name, before HTML decoding.
                var isUndetermined = item.Item.ItemName.Contains(UndeterminedPartSubString);
                // Decodes HTML entities such as &amp; to & for display.
                var cleanPartDescription = HttpEncoder.HtmlDecode(item.Item.ItemName);
                partsMap.Add(key, new LEGOSetPartInfo
                {
                    BLItemNumber = item.Item.ItemNumber,
                    LDrawItemNumber = ldrawItemNo,
                    PartDescription = cleanPartDescription,
                    ItemType = item.Item.ItemType,
                    IsSticker = r.IsSticker,
                    ColorName = blColor?.ColorName,
                    BLColorID = variantColor,
                    LDrawColorID = ldrawColor,
                    Quantity = quantity,
                    ImageURL = imageUrl,
                    CatalogURL = catalogUrl,
                    IsUndetermined = isUndetermined
                });
            }

            // The array order is the dictionary's enumeration order, not a sorted one.
            return partsMap.Values.ToArray();
        }

        public int GetFlattenedPartCountForInventory(
            InventoryItem inventory,
            LEGOSetPartOutOptions options)
        {
            // Walks the same enumeration as FlattenInventory but builds no part records or URLs.
            var count = 0;
            foreach (var r in LEGOSetUtility.EnumerateInventory(inventory, options, _partInfoMapper))
            {
                count += r.TotalQuantity;
            }

            return count;
        }
    }
}
