/*
 * Fills a LEGO set details tab from a set query result. LoadLEGOSetDetailsAsync resets the view
 * and shows the name, number and year. It then awaits the set inventory, computes the content
 * counts and the part list, and starts the physical data, image and instruction loads without
 * awaiting them; all of these share one cancellation source. Each loader reads the view's Data,
 * changes only its own fields and assigns it back. The part list is virtualized: the view binds
 * and unbinds rows by index into _parts, and thumbnails that finish later are applied only to rows
 * still bound. The two import buttons pick an import method by type and run an interactive import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Services.LEGOSetImport;
using Script.Services.LEGOSetImport.Categories;
using Script.Services.Inventory;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.Application.Services;
using Studio.DataModel.BackendData;
using Studio.LEGOAPI.Models;
using Studio.UI.Components;
using UnityEngine;
using ItemType = Studio.DataModel.BackendData.ItemType;
using Object = UnityEngine.Object;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenLEGOSetDetailsTabController : IHomeScreenLEGOSetDetailsTabController, ITabListener
    {
        public LEGOSetQueryResultItem SetInfo { get; private set; }

        public HomeScreenLEGOSetDetailsTabController(
            IHomeScreenController homeScreenController,
            IHomeScreenLEGOSetDetailsTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache,
            ILEGOSetInfoService setInfoService,
            IInventoryService inventoryService,
            ILEGOSetImportService setImportService,
            IPartInfoService partInfoMapper,
            IURLOpener urlOpener)
        {
            _homeScreenController = homeScreenController;
            _viewComponent = viewComponent;
            _textureCache = textureCache;
            _setInfoService = setInfoService;
            _inventoryService = inventoryService;
            _setImportService = setImportService;
            _partInfoMapper = partInfoMapper;
            _urlOpener = urlOpener;

            // Forget runs the import without awaiting it; ImportSetAsync catches and logs its own
            // exceptions.
            _viewComponent.ImportAsPartsButtonClicked += () => ImportSetAsync(false).Forget();
            _viewComponent.ImportAsPaletteButtonClicked += () => ImportSetAsync(true).Forget();
            // The list calls these with row indexes into _parts. They must be set before
            // CreateParts calls Refresh, which is when rows get bound.
            _viewComponent.PartList.BindAction = BindPartListItem;
            _viewComponent.PartList.UnbindAction = UnbindPartListItem;
        }

        public void Activate()
        {
        }

        public void Deactivate()
        {
        }

        /// <summary>
        /// Each call cancels and replaces the previous source, so loads still running for an
        /// earlier set see cancellation and stop before writing to the view.
        /// </summary>
        public async UniTask LoadLEGOSetDetailsAsync(LEGOSetQueryResultItem setInfo)
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            // The local copy keeps this call's source, so after the await below it can tell
            // whether a newer call has replaced and cancelled it.
            CancellationTokenSource cts = _cancellationTokenSource = new CancellationTokenSource();

            // The view is cleared before the first await, so the previous set's links, parts and
            // slides never show beside the new set's header.
            _viewComponent.InstructionLinkList.ClearItems();
            _viewComponent.PartList.Clear();
            _viewComponent.ModelImageSlideShow.Slides = null;

            SetInfo = setInfo;

            IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData data = new()
            {
                Name = setInfo.SetName,
                SetNumber = setInfo.SetNumber,
                YearReleased = setInfo.ReleaseYear
            };

            _viewComponent.Data = data;

            InventoryItem inventory = await _inventoryService.GetInventoryAsync(setInfo.SetNumber, ItemType.Set);

            // A newer call started during the inventory fetch; returning stops this stale
            // inventory from overwriting the newer set's counts and parts.
            if (cts.IsCancellationRequested)
                return;

            // Contents and parts are computed synchronously from the fetched inventory. The other
            // three loads run concurrently and each writes back only its own Data fields.
            LoadSetContents(inventory);
            
            LoadSetPhysicalDataAsync(cts.Token).Forget();
            LoadSetImagesAsync(setInfo, cts.Token).Forget();
            LoadSetInstructionsAsync(setInfo.SetNumber, cts.Token).Forget();
            LoadParts(inventory, cts.Token);
        }

        private async UniTaskVoid ImportSetAsync(bool asPalette)
        {
            try
            {
                // The button decides which concrete import method type is wanted; the service's
                // list is searched for the first instance of that type.
                Type desiredImporter = asPalette ? typeof(LEGOSetImportMethodPalette) : typeof(LEGOSetImportMethodLooseParts);
                var importMethods = await _setImportService.GetImportMethodsAsync(SetInfo);
                // First throws when no method of that type is returned; the catch below logs it
                // and nothing is imported.
                ILEGOSetImportMethod importMethod = importMethods.First(m => desiredImporter.IsInstanceOfType(m));
                await _setImportService.ImportInteractivelyAsync(SetInfo, importMethod, confirmCallback: async () =>
                {
                    // Make sure Studio is at the Model Editor page before we import, in case the user has the Set Details page open.
                    await _homeScreenController.CreateNewFile();
                    // Yielding one frame after creating the new file lets the editor settle before
                    // the import continues.
                    await UniTask.Yield();
                });
            }
            catch (Exception e)
            {
                // The set number is read from the view's Data, which LoadLEGOSetDetailsAsync set
                // from the same SetInfo.
                Debug.LogError($"Failed to import LEGO Set: {_viewComponent.Data.SetNumber}");
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Sums TotalQuantity per item type over the inventory enumerated with the content-stats
        /// options. For example, a Part with quantity 4, a Part with quantity 2 and a Minifig with
        /// quantity 1 give PartCount 6 and MinifigureCount 1. Any other type is logged and not
        /// counted.
        /// </summary>
        private void LoadSetContents(InventoryItem inventory)
        {
            int setCount = 0;
            int partCount = 0;
            int minifigCount = 0;
            
            foreach (LEGOSetEnumerationResult enumeration in LEGOSetUtility.EnumerateInventory(inventory, s_PartOutOptionsForContentStats, _partInfoMapper))
            {
                ItemType itemType = enumeration.Item.Item.ItemType;
                switch (itemType)
                {
                    case ItemType.Set:
                        setCount += enumeration.TotalQuantity;
                        break;
                    case ItemType.Part:
                        partCount += enumeration.TotalQuantity;
                        break;
                    case ItemType.Minifig:
                        minifigCount += enumeration.TotalQuantity;
                        break;
                    default:
                        Debug.LogWarning($"Encountered unexpected item type {itemType} when enumerating set contents.");
                        break;
                }
            }

            IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData data = _viewComponent.Data;
            data.SetCount = setCount;
            data.PartCount = partCount;
            data.MinifigureCount = minifigCount;
            _viewComponent.Data = data;
        }

        /// <summary>
        /// Requests physical info for just this set and reads the first entry. The box width,
        /// height and length become the x, y and z of DimensionsInCm, cast from their stored type
        /// to float.
        /// </summary>
        private async UniTask LoadSetPhysicalDataAsync(CancellationToken cancellationToken)
        {
            LEGOSetPhysicalInfo[] setData =
                await _setInfoService.GetSetPhysicalInfoAsync(new[] { SetInfo.SetNumber }, cancellationToken);
            IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData data = _viewComponent.Data;
            data.Name = SetInfo.SetName;
            data.WeightInGrams = (float)setData[0].BoxWeight;
            data.DimensionsInCm = new Vector3((float)setData[0].BoxWidth, (float)setData[0].BoxHeight,
                (float)setData[0].BoxLength);
            _viewComponent.Data = data;
        }

        private void LoadParts(InventoryItem inventory, CancellationToken cancellationToken)
        {
            IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData data = _viewComponent.Data;

            CreateParts(inventory, out int lotCount, out int lotCountMissing, cancellationToken);

            data.TotalLotCount = lotCount;
            data.LotCountNotInStudio = lotCountMissing;
            // Import is enabled only when the flattened part list has at least one lot.
            data.EnableImport = lotCount > 0;

            _viewComponent.Data = data;
        }

        /// <summary>
        /// Shows up to three images: main, box and instructions. If no image info comes back, the
        /// slideshow gets an empty array.
        /// </summary>
        private async UniTask LoadSetImagesAsync(LEGOSetQueryResultItem info, CancellationToken cancellationToken)
        {
            LEGOSetImages images = await _setInfoService.GetSetImagesAsync(info.SetNumber, cancellationToken);
            if (images == null)
            {
                _viewComponent.ModelImageSlideShow.Slides = Array.Empty<ImageSlideData>();
                return;
            }

            // Three empty slides are shown first so each image can be placed at its fixed index as
            // soon as it arrives, in any order.
            _viewComponent.ModelImageSlideShow.Slides = new ImageSlideData[3];
            _viewComponent.ModelImageSlideShow.CurrentSlide.Value = 0;

            List<ImageSlideData> slides = new List<ImageSlideData>
            {
                new(),
                new(),
                new(),
            };

            // If any single load throws on cancellation, WhenAll throws too and the final Slides
            // assignment below is skipped.
            await UniTask.WhenAll(
                LoadSingleSetImageAsync(images.MainImageURL, slides, 0, cancellationToken),
                LoadSingleSetImageAsync(images.BoxImageURL, slides, 1, cancellationToken),
                LoadSingleSetImageAsync(images.InstructionImageURL, slides, 2, cancellationToken)
            );

            // Slots whose image failed stay as empty placeholders and are dropped here. If only
            // the box image fails, the final array holds two slides, main then instructions.
            slides.RemoveAll(s => s.Texture == null);
            _viewComponent.ModelImageSlideShow.Slides = slides.ToArray();
        }

        /// <summary>
        /// Writes the slide both into the shared list, which is used for the final trimmed array,
        /// and into the view at the same index for immediate display.
        /// </summary>
        private async UniTask LoadSingleSetImageAsync(string imageUrl, List<ImageSlideData> slides, int index,
            CancellationToken token)
        {
            Texture2D imageTexture = await _textureCache.GetOrDownload(imageUrl);

            // Throwing rather than returning makes the WhenAll in LoadSetImagesAsync end early, so
            // a stale set's images never replace a newer set's slides.
            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            // A null texture leaves the placeholder at this index, which LoadSetImagesAsync later
            // removes.
            if (imageTexture == null)
                return;

            ImageSlideData slide = new ImageSlideData
            {
                Texture = imageTexture
            };

            slides[index] = slide;
            _viewComponent.ModelImageSlideShow.SetSlideData(index, slide);
        }

        private async UniTask LoadSetInstructionsAsync(string setNumber, CancellationToken cancellationToken)
        {
            IReadOnlyList<BuildingInstructionFile> instructions =
                await _setInfoService.GetBuildingInstructionsAsync(setNumber, cancellationToken);
            if (instructions == null)
                return;

            // Adds one clickable cover item per instruction file. Each cover loads on its own, so
            // a slow cover does not hold back the others.
            foreach (BuildingInstructionFile file in instructions)
            {
                IImageSlideViewComponent viewComponent = _viewComponent.InstructionLinkList.CreateItem();
                LoadInstructionImage(viewComponent, file.CoverUrl, cancellationToken).Forget();
                // The lambda captures this iteration's file and item. A click clears the item's
                // current state and opens the file URL.
                viewComponent.Clicked += () =>
                {
                    viewComponent.IsCurrent = false;
                    _urlOpener.OpenURL(file.FileUrl);
                };
            }
        }

        /// <summary>
        /// Unlike set slides, a null texture is still assigned here, so the item keeps its place in
        /// the list without an image.
        /// </summary>
        private async UniTask LoadInstructionImage(IImageSlideViewComponent viewComponent, string imageUrl,
            CancellationToken cancellationToken)
        {
            Texture2D imageTexture = await _textureCache.GetOrDownload(imageUrl);

            if (cancellationToken.IsCancellationRequested)
                throw new TaskCanceledException();

            viewComponent.Data = new ImageSlideData() { Texture = imageTexture };
        }

        /// <summary>
        /// Flattens the inventory with the part-list options into lots. lotCount ends equal to
        /// _parts.Count, and lotCountMissing counts the lots that cannot be shown in Studio.
        /// </summary>
        private void CreateParts(InventoryItem inventory, out int lotCount, out int lotCountMissing,
            CancellationToken cancellationToken)
        {
            lotCount = 0;
            lotCountMissing = 0;

            IReadOnlyList<LEGOSetPartInfo> setPartInfo = _setInfoService.FlattenInventory(inventory, s_PartOutOptionsForPartList);
            _parts = new List<LEGOSetPartInfo>(setPartInfo);
            foreach (LEGOSetPartInfo legoSetPartInfo in _parts)
            {
                // Prefixes the colour name when there is one, e.g. ColorName "Red" and description
                // "Brick 2 x 4" give "Red Brick 2 x 4".
                legoSetPartInfo.PartDescription = string.IsNullOrEmpty(legoSetPartInfo.ColorName)
                    ? legoSetPartInfo.PartDescription
                    : $"{legoSetPartInfo.ColorName} {legoSetPartInfo.PartDescription}";
            }

            // Lots without an LDraw item number sort first, then by description with an ordinal
            // compare, which is case-sensitive. "Red Brick" without a number comes before "Blue
            // Plate" with one.
            _parts.Sort((p1, p2) =>
            {
                bool hasItemNumber1 = !string.IsNullOrEmpty(p1.LDrawItemNumber);
                bool hasItemNumber2 = !string.IsNullOrEmpty(p2.LDrawItemNumber);

                if (hasItemNumber1 && !hasItemNumber2)
                    return 1;
                if (!hasItemNumber1 && hasItemNumber2)
                    return -1;

                return string.Compare(p1.PartDescription, p2.PartDescription, StringComparison.Ordinal);
            });

            // Old row mappings refer to the previous list, so they are cleared before the new
            // count is set and Refresh rebinds rows against the new _parts.
            _partViewComponents.Clear();
            _viewComponent.PartList.ItemCount = _parts.Count;
            _viewComponent.PartList.Refresh();

            foreach (LEGOSetPartInfo part in _parts)
            {
                // A lot counts as in Studio only with both an LDraw item number and an LDraw
                // colour ID of 0 or more, the same test BindPartListItem uses for ExistsInStudio.
                // For example, 10 lots of which 3 lack a number give 10 and 3.
                bool inStudio = !string.IsNullOrEmpty(part.LDrawItemNumber) && part.LDrawColorID >= 0;

                ++lotCount;
                if (!inStudio)
                    ++lotCountMissing;
            }
        }

        /// <summary>
        /// Fills one visible row. The mapping lets a thumbnail that finishes later find the row its
        /// part is currently bound to.
        /// </summary>
        private void BindPartListItem(ILEGOSetPartListItemViewComponent viewComponent, int index)
        {
            if (index < 0 || index >= _parts.Count)
                return;

            LEGOSetPartInfo partInfo = _parts[index];
            _partViewComponents[partInfo] = viewComponent;

            ILEGOSetPartListItemViewComponent.InitializationData data =
                new ILEGOSetPartListItemViewComponent.InitializationData()
                {
                    PartNumber = partInfo.BLItemNumber,
                    PartName = partInfo.PartDescription,
                    BLColorID = partInfo.BLColorID,
                    Quantity = partInfo.Quantity,
                    ExistsInStudio = !string.IsNullOrEmpty(partInfo.LDrawItemNumber) && partInfo.LDrawColorID >= 0,
                    CatalogURL = partInfo.CatalogURL
                };

            // A cached thumbnail is shown at once; otherwise the row appears without one and a
            // download starts under the current load's token.
            if (_textureCache.TryGetFromCache(partInfo.ImageURL, out Texture2D thumbnail))
            {
                data.Thumbnail = thumbnail;
            }

            viewComponent.Data = data;

            if (data.Thumbnail == null)
            {
                LoadPartImage(partInfo, _cancellationTokenSource.Token).Forget();
            }
        }

        /// <summary>
        /// Dropping the mapping when a row is recycled stops a late thumbnail from being written
        /// into a row that now shows another part.
        /// </summary>
        private void UnbindPartListItem(ILEGOSetPartListItemViewComponent viewComponent, int index)
        {
            if (index < 0 || index >= _parts.Count)
                return;

            LEGOSetPartInfo partInfo = _parts[index];
            _partViewComponents.Remove(partInfo);
        }

        /// <summary>
        /// After the download completes, the thumbnail is applied only if the part is still bound.
        /// Data is read back first so the row's other fields are kept.
        /// </summary>
        private async UniTask LoadPartImage(LEGOSetPartInfo partInfo, CancellationToken cancellationToken)
        {
            Texture2D thumbnail = await _textureCache.GetOrDownload(partInfo.ImageURL);

            if (cancellationToken.IsCancellationRequested)
                throw new TaskCanceledException();

            if (!_partViewComponents.TryGetValue(partInfo, out ILEGOSetPartListItemViewComponent viewComponent))
                return;

            ILEGOSetPartListItemViewComponent.InitializationData data = viewComponent.Data;
            data.Thumbnail = thumbnail;
            viewComponent.Data = data;
        }

        /// <summary>
        /// Options for the header counts: minifigs, missing parts and sprue parts are set to
        /// Include, sets are parted out, and stickers are included.
        /// </summary>
        private static readonly LEGOSetPartOutOptions s_PartOutOptionsForContentStats = new()
        {
            MinifigHandling = LEGOSetPartOutHandling.Include,
            SetHandling = LEGOSetPartOutHandling.PartOut,
            MissingPartsHandling = LEGOSetPartOutHandling.Include,
            SpruePartHandling = LEGOSetPartOutHandling.Include,
            IncludeStickers = true,
            IncludeExtraParts = false
        };

        /// <summary>
        /// Options for the part list: every handling is set to PartOut, stickers are excluded, and
        /// sticker variants are included.
        /// </summary>
        private static readonly LEGOSetPartOutOptions s_PartOutOptionsForPartList = new()
        {
            MinifigHandling = LEGOSetPartOutHandling.PartOut,
            SetHandling = LEGOSetPartOutHandling.PartOut,
            MissingPartsHandling = LEGOSetPartOutHandling.PartOut,
            SpruePartHandling = LEGOSetPartOutHandling.PartOut,
            IncludeStickers = false,
            IncludeExtraParts = false,
            IncludeStickerVariants = true
        };

        /// <summary>
        /// Maps each part to its currently bound row; entries are filled by bind, removed by unbind
        /// and cleared when a new part list is built.
        /// </summary>
        private readonly Dictionary<LEGOSetPartInfo, ILEGOSetPartListItemViewComponent> _partViewComponents = new();

        /// <summary>
        /// Replaced by CreateParts on each load; row indexes from the list view point into this
        /// list.
        /// </summary>
        private List<LEGOSetPartInfo> _parts;
        /// <summary>
        /// Source for the current load, cancelled and replaced by each LoadLEGOSetDetailsAsync
        /// call; thumbnail downloads started by binding also use its token.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private readonly IHomeScreenController _homeScreenController;
        private readonly IHomeScreenLEGOSetDetailsTabViewComponent _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly IInventoryService _inventoryService;
        private readonly ILEGOSetInfoService _setInfoService;
        private readonly ILEGOSetImportService _setImportService;
        private readonly IPartInfoService _partInfoMapper;
        private readonly IURLOpener _urlOpener;
    }
}
