/*
 * Drives the replacement dialog from construction to submit. The constructor creates the view,
 * hooks its cancel and submit events and reads the image and catalog base URLs. Initialize shows
 * notes for undetermined parts and unreplaceable sticker sheets, then starts FillListAsync. That
 * method fetches options for all missing parts, creates one item view and controller per part, and
 * seeds _selectedReplacements from saved preferences or the first suggestion. Each item's
 * selection change updates both the preference store and _selectedReplacements. Submitting turns
 * those choices into new part records, while cancelling stops the fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Studio.Common.Observables;
using Cysharp.Threading.Tasks;
using NUnit.Framework;
using Script.Preference;
using Script.Services;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using Studio.DataModel.BackendData;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    /// <summary>
    /// Drives the missing-part replacement dialog: one item per missing part, a current choice per
    /// part kept in step with the user's saved preferences, and a submitted mapping keyed by each
    /// missing part's PriviNex item number.
    /// </summary>
    public class LEGOSetPartReplaceController : ILEGOSetPartReplaceController
    {
        /// <summary>
        /// Cancelled when the dialog is cancelled or submitted, which stops a fill that is still
        /// running.
        /// </summary>
        private readonly CancellationTokenSource _cts;
        private readonly IReadOnlyList<LEGOSetPartInfo> _missingParts;
        private readonly IPartReplacementService _partReplacementService;
        private readonly IReplacementItemController.Factory _replacementItemControllerFactory;
        private readonly ILEGOSetPartReplacementPreferences _replacementPreferences;
        private readonly IExternalLinksService _externalLinksService;

        /// <summary>
        /// Read once in the constructor and reused for every converted option's image and catalog
        /// URLs.
        /// </summary>
        private string cachedImageBaseUrl;
        private string cachedCatalogBaseUrl;
        /// <summary>
        /// Sticker sheet IDs that cannot be replaced; a note is shown only when the list is
        /// non-empty.
        /// </summary>
        private readonly IReadOnlyList<string> _stickerSheetsNotReplaceable;

        public event Action<Dictionary<string, LEGOSetPartInfo>> Submitted;
        public event Action Cancelled;

        private readonly ILEGOSetPartReplaceView _viewComponent;
        public List<IReplacementItemController> ReplacePartItemControllers { get; } = new();

        /// <summary>
        /// One entry per created item, holding either the current choice or SkipReplacingPart.
        /// FillListAsync seeds it, item selections update it, and submit reads all of it.
        /// </summary>
        private readonly Dictionary<LEGOSetPartInfo, PartItemData> _selectedReplacements = new();

        private const string k_DefaultNoDescription = "No description available.";

        public LEGOSetPartReplaceController(IReadOnlyList<LEGOSetPartInfo> missingParts,
            IReadOnlyList<string> stickerSheetsNotReplaceable, IPartReplacementService partReplacementService,
            ILEGOSetPartReplacementPreferences replacementPreferences,
            IReplacementItemController.Factory replacementItemControllerFactory,
            ILEGOSetPartReplaceView.Factory viewComponentFactory,
            IExternalLinksService externalLinksService
        )
        {
            // Null inputs become empty lists, so Initialize and the fill loop run with nothing to
            // show instead of failing.
            _missingParts = missingParts ?? (new List<LEGOSetPartInfo>().AsReadOnly());
            _stickerSheetsNotReplaceable = stickerSheetsNotReplaceable ?? (new List<string>().AsReadOnly());
            _partReplacementService = partReplacementService;
            _replacementPreferences = replacementPreferences;
            _externalLinksService = externalLinksService;
            _replacementItemControllerFactory = replacementItemControllerFactory;

            // The view is created and its events hooked before Initialize shows anything.
            _viewComponent = viewComponentFactory.Create();
            _viewComponent.Cancelled += OnCancelled;
            _viewComponent.ReplacePartsButtonPressed += OnReplacePartsButtonPressed;

            _cts = new CancellationTokenSource();

            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_ItemImageURL, out cachedImageBaseUrl);
            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_Catalog_PartCatalogURL, out cachedCatalogBaseUrl);
        }

        /// <summary>
        /// Called by the container after construction. The fill is fire-and-forget, so this returns
        /// before any items exist.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            if (_missingParts.Any(x => x.IsUndetermined))
            {
                _viewComponent.DisplayUndeterminedTypePartsNote();
            }

            HandleStickersSheetsNotImported(_stickerSheetsNotReplaceable);

            FillListAsync(_missingParts, _cts.Token).Forget();
        }

        private async UniTaskVoid FillListAsync(IReadOnlyList<LEGOSetPartInfo> missingParts,
            CancellationToken cancellationToken)
        {
            // One request covers all missing parts, and the results are paired with the parts by
            // index.
            PartReplacementList[] results =
                await _partReplacementService.GetPartReplacementOptionsAsync(missingParts, cancellationToken);

            // Result i must belong to missing part i, because the loop below pairs them by
            // position.
            Assert.IsTrue(missingParts.Count == results.Length, "Mismatch between missing parts and replacement results");

            for (int i = 0; i < results.Length; i++)
            {
                // Checked per item, so a cancel stops item creation midway and IsLoading is never
                // cleared.
                cancellationToken.ThrowIfCancellationRequested();

                LEGOSetPartInfo missingPart = missingParts[i];

                ConvertToPartItemData(missingPart, results[i], out var initializationData);

                var replacementItemController = CreateReplacementOptionViewAndController(missingPart, initializationData);
                ReplacePartItemControllers.Add(replacementItemController);

                // A part with no preferred or suggested replacement starts as skipped, so each
                // created item has an entry at submit time.
                if (initializationData.ReplacementPart.HasValue)
                    _selectedReplacements.Add(missingPart, initializationData.ReplacementPart.Value);
                else
                    _selectedReplacements.Add(missingPart, PartItemData.SkipReplacingPart);
            }

            // Cleared only after every result has produced an item.
            _viewComponent.IsLoading.Value = false;
        }

        private void ConvertToPartItemData(LEGOSetPartInfo missingPart, PartReplacementList replacements, out IReplacementItemViewComponent.InitializationData initializationData)
        {
            var missingPartItemData = ConvertToPartItemData(missingPart);
            var suggestedReplacementsData = ConvertToPartItemData(replacements.SuggestedParts);
            // Becomes the item's initial selection: a matching saved preference first, then the
            // first suggested option.
            var suggestedReplacement = GetSuggestedReplacement(missingPart.BLItemNumber, replacements, suggestedReplacementsData);
            var allCustomParts = ConvertToPartItemData(replacements.AllCustomParts);

            initializationData = new IReplacementItemViewComponent.InitializationData
            {
                MissingPart = missingPartItemData,
                ReplacementPart = suggestedReplacement,
                SuggestedReplacements = suggestedReplacementsData,
                AllCustomParts = allCustomParts
            };
        }

        private IReplacementItemController CreateReplacementOptionViewAndController(LEGOSetPartInfo missingPart, IReplacementItemViewComponent.InitializationData data)
        {
            // The item view is created inside the dialog's replacement list, then the factory
            // binds a controller to it.
            var viewComponent = _viewComponent.Replacements.CreateItem(data);
            var controller = _replacementItemControllerFactory.Create(viewComponent);
            // The closure captures missingPart, so each item's changes update only its own entry;
            // the old value is ignored.
            controller.SelectedReplacement.ValueChanged += delegate (PartItemData? _, PartItemData? newReplacement)
            {
                HandleReplacementUpdate(missingPart, newReplacement);
            };
            return controller;
        }

        /// <summary>
        /// The order is a saved preference that still matches an offered option, then the first
        /// suggestion, then null, which means skip. For example, with no preference and suggestions
        /// [A, B], the result is A.
        /// </summary>
        private PartItemData? GetSuggestedReplacement(string missingPartPriviNexItemNumber,
            PartReplacementList replacementList, IReadOnlyList<PartItemData> suggestedReplacements)
        {
            if (TryGetFromPreferences(missingPartPriviNexItemNumber, replacementList, out PartItemData data))
            {
                return data;
            }

            if (suggestedReplacements.Count <= 0)
            {
                return null;
            }

            return suggestedReplacements[0];
        }

        private bool TryGetFromPreferences(string priviNexItemNumber, PartReplacementList partReplacementList,
            out PartItemData preferredReplacement)
        {
            preferredReplacement = default;
            // Preferences map a BLItemNumber to an LDraw file name, or to SkipReplacingPart's file
            // name when the user chose to skip.
            if (!_replacementPreferences.TryGetValue(priviNexItemNumber, out string lDrawPartNumber))
            {
                return false;
            }

            if (lDrawPartNumber.Equals(PartItemData.SkipReplacingPart.LDrawFileName))
            {
                preferredReplacement = PartItemData.SkipReplacingPart;
                return true;
            }

            // Suggested parts are searched before custom parts, and file names must match exactly,
            // with case counted.
            var preferredReplacementOption = partReplacementList.SuggestedParts
                .FirstOrDefault(x => x.LDrawFileName.Equals(lDrawPartNumber));

            // A result equal to default(PartReplacementOption) is treated as no match.
            if (!preferredReplacementOption.Equals(default(PartReplacementOption)))
            {
                preferredReplacement = ConvertToPartItemData(preferredReplacementOption);
                return true;
            }

            preferredReplacementOption =
                partReplacementList.AllCustomParts.FirstOrDefault(x => x.LDrawFileName.Equals(lDrawPartNumber));

            if (!preferredReplacementOption.Equals(default(PartReplacementOption)))
            {
                preferredReplacement = ConvertToPartItemData(preferredReplacementOption);
                return true;
            }

            // A stale preference is logged and ignored here, so the caller falls back to the first
            // suggestion; the saved preference is not changed.
            Debug.LogWarning($"The preferred replacement LDraw Part Number: {lDrawPartNumber} for missing PriviNex Item: {priviNexItemNumber}, could not be found." +
                             "This could be caused by the LDraw file being removed from the users Custom Parts folder or the part not being recommended as a replacement from our API.");
            return false;
        }

        private void HandleStickersSheetsNotImported(IEnumerable<string> stickerSheetIDs)
        {
            // Converted to an array once, so the emptiness check and the view call see the same
            // items.
            var stickerSheetProperties = stickerSheetIDs.ToArray();
            if (stickerSheetProperties.Length != 0)
            {
                _viewComponent.HandleStickers(stickerSheetProperties);
            }
        }

        private void OnCancelled()
        {
            _cts?.Cancel();
            Cancelled?.Invoke();
        }

        private void OnReplacePartsButtonPressed()
        {
            // Builds one record per entry. ID, description and image come from the chosen
            // replacement, while quantity and colours are kept from the missing part.
            Dictionary<string, LEGOSetPartInfo> partInformation = new Dictionary<string, LEGOSetPartInfo>();
            foreach (var (missingPart, replacement) in _selectedReplacements)
            {
                var information = replacement;
                // A skipped part gets an empty LDrawItemNumber, not the skip marker's file name.
                string ldrawFileName = information.Equals(PartItemData.SkipReplacingPart)
                    ? string.Empty
                    : information.LDrawFileName;

                var part = new LEGOSetPartInfo
                {
                    BLItemNumber = information.ID,
                    LDrawItemNumber = ldrawFileName,
                    PartDescription = information.Description,
                    ImageURL = information.ImageURL,
                    ItemType = ItemType.Part,
                    IsSticker = false,
                    Quantity = missingPart.Quantity,
                    ColorName = missingPart.ColorName,
                    BLColorID = missingPart.BLColorID,
                    LDrawColorID = missingPart.LDrawColorID
                };

                // Keyed by PriviNex item number, so two missing parts sharing a number (for
                // example in different colours) make Add throw.
                partInformation.Add(missingPart.BLItemNumber, part);
            }

            // The fill is cancelled and its token source disposed before Submitted is raised; the
            // view closes last.
            _cts?.Cancel();
            _cts?.Dispose();
            Submitted?.Invoke(partInformation);

            _viewComponent.Close();
        }

        private void HandleReplacementUpdate(LEGOSetPartInfo missingPart, PartItemData? replacement)
        {
            // A null selection is stored as a skip. Both branches save the choice under the
            // missing part's BLItemNumber, so later dialogs start from it.
            if (replacement != null)
            {
                _replacementPreferences.SetValue(missingPart.BLItemNumber, replacement.Value.LDrawFileName);
                _selectedReplacements[missingPart] = replacement.Value;
            }
            else
            {
                _replacementPreferences.SetValue(missingPart.BLItemNumber,
                    PartItemData.SkipReplacingPart.LDrawFileName);
                _selectedReplacements[missingPart] = PartItemData.SkipReplacingPart;
            }
        }

        private PartItemData ConvertToPartItemData(PartReplacementOption partInfo)
        {
            var itemData = new PartItemData();

            // With no PriviNex number the ID falls back to the file name minus its last four
            // characters, e.g. "3001.dat" gives "3001"; names shorter than four characters throw.
            itemData.ID = string.IsNullOrEmpty(partInfo.PriviNexItemNumber)
                ? partInfo.LDrawFileName[..^4]
                : partInfo.PriviNexItemNumber;
            itemData.Description =
                string.IsNullOrEmpty(partInfo.Description) ? k_DefaultNoDescription : partInfo.Description;
            itemData.ImageURL = partInfo.GetImageURL(cachedImageBaseUrl);
            itemData.CatalogURL = partInfo.GetCatalogURL(cachedCatalogBaseUrl);
            itemData.LDrawFileName = partInfo.LDrawFileName;
            itemData.LDrawColorCodeForPreview = partInfo.LDrawColorCodeForPreview;
            itemData.BLColorCodeForPreview = partInfo.BLColorIDForPreview;
            itemData.IsCustomPart = partInfo.IsCustomPart;

            return itemData;
        }

        /// <summary>
        /// Keeps the input order, so index 0 stays the first suggestion that
        /// GetSuggestedReplacement falls back to.
        /// </summary>
        private PartItemData[] ConvertToPartItemData(IReadOnlyList<PartReplacementOption> partInformation)
        {
            PartItemData[] itemDatas = new PartItemData[partInformation.Count];

            for (int i = 0; i < partInformation.Count; i++)
                itemDatas[i] = ConvertToPartItemData(partInformation[i]);

            return itemDatas;
        }

        /// <summary>
        /// Unlike the option overload, only a null description gets the default text here; an empty
        /// one is kept.
        /// </summary>
        private PartItemData ConvertToPartItemData(LEGOSetPartInfo partInfo)
        {
            return new PartItemData
            {
                ID = partInfo.BLItemNumber,
                Description = partInfo.PartDescription ?? k_DefaultNoDescription,
                ImageURL = partInfo.ImageURL,
                CatalogURL = partInfo.CatalogURL,
                LDrawFileName = partInfo.LDrawItemNumber,
                LDrawColorCodeForPreview = partInfo.LDrawColorID,
                BLColorCodeForPreview = partInfo.BLColorID
            };
        }
    }
}
